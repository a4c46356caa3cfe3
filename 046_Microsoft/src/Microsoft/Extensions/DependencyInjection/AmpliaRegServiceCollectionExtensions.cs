/*
 * Registers the Amplia Reg client in dependency injection: optional options setup, a typed
 * HttpClient for IAmpliaRegService whose primary handler checks certificates, and a default time
 * provider. It returns a builder so further configuration can be chained.
 */
using System;
using Melsano.AmpliaRegNg.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection {
    /// <summary>
    /// Extension methods used with the <see cref="IServiceCollection"/> type, for installing the Amplia Reg client.
    /// </summary>
    public static class AmpliaRegServiceCollectionExtensions {

        ///<summary>
        /// Installs Amplia Reg as a service in the <see cref="IServiceCollection"/> for use in ASP.NET projects.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/>.</param>
        /// <param name="setupAction">Optional delegate that may be used for configuring service options.</param>
        /// <returns>A <see cref="IAmpliaRegIntegrationBuilder"/>, which may be used for subsequent configuration.</returns>
        public static IAmpliaRegIntegrationBuilder AddAmpliaReg(
                this IServiceCollection services,
                Action<AmpliaRegOptions> setupAction = null) {

            // Without a delegate, options come only from other registrations, such as the
            // builder's Configure.
            if (setupAction != null) {
                services.Configure(setupAction);
            }

            // The handler is registered itself because ConfigurePrimaryHttpMessageHandler resolves
            // it from the container, which also supplies its options and logger.
            services.AddTransient<AmpliaRegHttpMessageHandler>();
            services.AddHttpClient<IAmpliaRegService, AmpliaRegService>()
                .ConfigurePrimaryHttpMessageHandler<AmpliaRegHttpMessageHandler>();
            // TryAdd keeps any ITimeProvider registered before this call, so callers can
            // substitute their own clock.
            services.TryAddSingleton<Melsano.Abstractions.ITimeProvider, Melsano.AmpliaRegNg.Client.SystemTimeProvider>();

            return new AmpliaRegIntegrationBuilder(services);
        }

    }
}
