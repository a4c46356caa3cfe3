/*
 * Simple holder returned by AddScanner that carries the service collection for chained setup
 * calls.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    internal class ScannerIntegrationBuilder : IScannerIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public ScannerIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
