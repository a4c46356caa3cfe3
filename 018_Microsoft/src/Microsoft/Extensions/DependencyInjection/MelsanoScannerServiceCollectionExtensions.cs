using System;
using Melsano.Scanner.Client;
using Melsano.Scanner.Client.AspNetCore;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Offers extended helpers to configure the <see cref="IServiceCollection"/>
    /// in a more natural and readable manner.
    /// </summary>
    public static class MelsanoScannerServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the Scanner dependencies.
        /// </summary>
        /// <param name="services">The collection of services.</param>
        /// <param name="setupAction">The action that configures the client control options.</param>
        public static IScannerIntegrationBuilder AddScanner(
            this IServiceCollection services,
            Action<ScannerOptions> setupAction = null)
        {
            // Options may instead come from a configuration section through the returned builder,
            // so a null action registers nothing here.
            if (setupAction != null)
                services.Configure(setupAction);
            // Typed client registration: each resolved IScannerService gets an HttpClient from the
            // factory, registered as transient.
            services.AddHttpClient<IScannerService, AspNetCoreScannerClient>();
            return new ScannerIntegrationBuilder(services);
        }
    }

    /// <summary>
    /// Only carries the collection so chained extension methods can add more registrations.
    /// </summary>
    internal class ScannerIntegrationBuilder : IScannerIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public ScannerIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
