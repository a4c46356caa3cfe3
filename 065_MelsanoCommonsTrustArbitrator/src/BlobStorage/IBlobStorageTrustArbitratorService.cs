using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents the TrustArbitrator Service seam connecting the Blobstorage provider.
    /// </summary>
    public interface IBlobStorageTrustArbitratorService
    {
        /// <summary>
        /// Gets an ITrustArbitrator from a JSON blob
        /// </summary>
        /// <returns>ITrustArbitrator</returns>
        Task<ITrustArbitrator> GetTrustArbitratorAsync(string blobName);

        /// <summary>
        /// Decodes the Trust Arbitrator and the trust roots from a JSON blob.
        /// </summary>
        /// <param name="blobName">The blob name.</param>
        /// <returns>The StandardPkis and Trustroots.</returns>
        Task<(List<JsonStandardPkis> standardPkis, List<string> trustedRoots)> Decode(string blobName);

        /// <summary>
        /// Saves the Trust Arbitrator and the trust roots.
        /// </summary>
        /// <param name="blobName">The blob name.</param>
        Task SaveTrustArbitratorAsync(string blobName, List<JsonStandardPkis> standardPkis, List<string> trustedRoots);
    }
}
