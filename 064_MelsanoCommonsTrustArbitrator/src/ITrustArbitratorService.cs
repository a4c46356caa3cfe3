using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Represents a trust arbitrator service, which provides on demand a trust arbitrator.
    /// </summary>
    public interface ITrustArbitratorService
    {
        /// <summary>
        /// Gets the trust arbitrator service name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a trust arbitrator for use on PKI operations.
        /// </summary>
        Task<ITrustArbitrator> GetTrustArbitratorAsync();

        /// <summary>
        /// Decodes a trust arbitrator into standards and roots.
        /// </summary>
        Task<(List<JsonStandardPkis> standards, List<string> roots)> DecodeTrustArbitratorAsync();
    }
}
