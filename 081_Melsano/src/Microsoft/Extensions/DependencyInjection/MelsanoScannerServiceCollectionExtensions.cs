/*
 * Registers ScannerService as a typed HttpClient implementing IScannerService, reading its
 * settings from IOptions<ScannerOptions>, and returns a builder for further configuration.
 */
using Melsano.Scanner.Client;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MelsanoScannerServiceCollectionExtensions
    {
        public static IScannerIntegrationBuilder AddScanner(this IServiceCollection services, Action<ScannerOptions> setupAction = null)
        {
            if (setupAction != null) {
                // When setupAction is null, options must come from elsewhere, such as the
                // builder's Configure, or the first request will fail the options check.
                services.Configure(setupAction);
            }

            services.AddHttpClient<IScannerService, ScannerService>();

            return new ScannerIntegrationBuilder(services);
        }
    }
}
