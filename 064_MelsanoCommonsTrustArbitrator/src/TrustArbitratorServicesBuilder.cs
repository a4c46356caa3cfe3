/*
 * Carries the service collection and the shared provider manager from AddTrustArbitrator to the
 * builder extension methods, so later setup calls register into the same collection and manager.
 */
using Microsoft.Extensions.DependencyInjection;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Builder to configure Trust Arbitrator services.
    /// </summary>
    internal class TrustArbitratorServicesBuilder : ITrustArbitratorServicesBuilder
    {
        public IServiceCollection Services { get; }
        public TrustArbitratorServiceProviderManager ProviderManager { get; }

        public TrustArbitratorServicesBuilder(
            IServiceCollection services,
            TrustArbitratorServiceProviderManager providerManager)
        {
            Services = services;
            ProviderManager = providerManager;
        }
    }
}
