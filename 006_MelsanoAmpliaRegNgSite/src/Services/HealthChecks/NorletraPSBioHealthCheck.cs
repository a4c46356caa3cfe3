using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services.HealthChecks
{
    /// <summary>
    /// Calls the NorleTra PSBio service only when NorletraPsBio is the configured biometric collection type
    /// and its health check is enabled. In every other case it returns without contacting the
    /// service.
    /// </summary>
    public class NorletraPSBioHealthCheck : IHealthCheck
    {
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly IOptions<NorletraPSBioConfig> norletraPSBioConfig;
        private readonly INorletraPSBioService norletraPSBioService;
        private readonly ILogger<NorletraPSBioHealthCheck> logger;

        public NorletraPSBioHealthCheck(
            IOptions<OrderConfig> orderConfig,
            IOptions<NorletraPSBioConfig> norletraPSBioConfig,
            INorletraPSBioService norletraPSBioService,
            ILogger<NorletraPSBioHealthCheck> logger)
        {
            this.orderConfig = orderConfig;
            this.norletraPSBioConfig = norletraPSBioConfig;
            this.norletraPSBioService = norletraPSBioService;
            this.logger = logger;
        }

        public string Name => "PSBio/NorleTra";

        public async Task CheckHealthAsync(HealthCheckContext context, CancellationToken ct)
        {
            // verificar tb se a opção que usa a NorleTraService está ativada
            if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.NorletraPsBio)
            {
                // The collection type is tested first, so HealthCheckEnabled has no effect when
                // another collection type is configured.
                logger.LogDebug("Skipping NorleTra PSBio health check because the configured BiometricCollectionType is {BiometricCollectionType}", orderConfig.Value.BiometricCollectionType);
                return;
            }

            if (!norletraPSBioConfig.Value.HealthCheckEnabled)
            {
                // This is reached only for NorletraPsBio, where a disabled check is logged at
                // Information level rather than Debug.
                logger.LogInformation("Skipping NorleTra PSBio health check because HealthCheckEnabled is {HealthCheckEnabled}", norletraPSBioConfig.Value.HealthCheckEnabled);
                return;
            }

            await norletraPSBioService.EnsureHealthyAsync(ct);
        }
    }
}
