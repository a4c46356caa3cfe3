/*
 * Health check named "Amplia" that hands all work to IAmpliaService.EnsureHealthyAsync. No value
 * is returned, so the outcome depends only on whether that call completes or throws.
 */
using Melsano.Amplia.Client;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Services.HealthChecks
{
    public class AmpliaHealthCheck : IHealthCheck
    {
        private readonly IAmpliaService ampliaService;

        public AmpliaHealthCheck(IAmpliaService ampliaService)
        {
            this.ampliaService =
                ampliaService;
        }

        public string Name => "Amplia";

        public async Task CheckHealthAsync(HealthCheckContext context, CancellationToken ct)
        {
            await ampliaService.EnsureHealthyAsync(ct);
        }
    }
}
