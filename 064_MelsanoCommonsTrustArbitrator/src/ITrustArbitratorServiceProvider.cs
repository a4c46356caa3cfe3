using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Supplies the trust arbitrator for one configured trust source.
    /// </summary>
    public interface ITrustArbitratorServiceProvider
    {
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
