using System.Collections.Generic;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Represents a trust arbitrator service factory, which provides trust arbitrator services.
    /// </summary>
    public interface ITrustArbitratorServiceFactory
    {
        /// <summary>
        /// Gets the default trust arbitrator service.
        /// </summary>
        ITrustArbitratorService GetTrustArbitratorService();

        /// <summary>
        /// Gets the trust arbitrator by name.
        /// </summary>
        /// <param name="name">The trust arbitrator service name.</param>
        ITrustArbitratorService GetTrustArbitratorService(string name);
        /// <summary>
        /// Gets all trust arbitrator services.
        /// </summary>
        List<ITrustArbitratorService> GetAllTrustArbitratorServices();
    }
}
