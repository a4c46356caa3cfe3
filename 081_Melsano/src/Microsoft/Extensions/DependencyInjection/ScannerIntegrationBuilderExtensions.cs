/*
 * Binds a configuration section to ScannerOptions and returns the same builder, so the call can be
 * chained after AddScanner.
 */
using Melsano.Scanner.Client;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ScannerIntegrationBuilderExtensions
    {
        public static IScannerIntegrationBuilder Configure(this IScannerIntegrationBuilder builder, IConfigurationSection configuration)
        {
            // This adds a configuration source; it can be used alongside the setupAction passed to
            // AddScanner.
            builder.Services.Configure<ScannerOptions>(configuration);
            return builder;
        }
    }
}
