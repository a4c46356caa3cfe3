using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// A helper interface for configuring trust arbitrator services.
    /// </summary>
    public interface ITrustArbitratorServicesBuilder
    {
        /// <summary>
        /// Gets the Microsoft.Extensions.DependencyInjection.IServiceCollection where services are configured.
        /// </summary>
        IServiceCollection Services { get; }
        /// <summary>
        /// Manager through which trust source providers are registered.
        /// </summary>
        TrustArbitratorServiceProviderManager ProviderManager { get; }
    }
}
