/*
 * Registers NetCoreAmpliaService as a typed HttpClient, then exposes it as IAmpliaService and,
 * wrapped, as IAmpliaCertificateManagementService. Optional setup configures AmpliaOptions first,
 * and the returned builder carries the same collection for further configuration.
 */
using System;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MelsanoAmpliaServiceCollectionExtensions
    {
        public static IAmpliaIntegrationBuilder AddAmplia(
            this IServiceCollection services,
            Action<AmpliaOptions> setupAction = null)
        {
            // With no setup action, AmpliaOptions are left to other registrations, such as the
            // builder's Configure extension.
            if (setupAction!=null)
            {
                services.Configure(setupAction);
            }

            services.AddHttpClient<NetCoreAmpliaService>();
            
            // Both interface registrations are transient and resolve NetCoreAmpliaService through
            // the typed-client registration, so each gets an HttpClient from the factory.
            services.AddTransient<IAmpliaService>(svcs => svcs.GetRequiredService<NetCoreAmpliaService>());

            services.AddTransient<IAmpliaCertificateManagementService>(svcs =>
                new AmpliaCertificateManagementService(svcs.GetRequiredService<NetCoreAmpliaService>())
            );

            return new AmpliaIntegrationBuilder(services);
        }
    }

    internal class AmpliaIntegrationBuilder : IAmpliaIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public AmpliaIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
