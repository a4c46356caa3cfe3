/*
 * Exposes a blob storage service as an ITrustArbitratorServiceProvider that always reads the blob
 * named in its own options. Each public method first checks the name through getBlobName, then
 * delegates to the service, which adds the folder from its own options.
 */
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents the Blobstorage TrustArbitrator Service Provider
    /// </summary>
    internal class BlobStorageTrustArbitratorServiceProvider : ITrustArbitratorServiceProvider
    {
        /// <summary>
        /// Key under which the provider factory is registered with the trust arbitrator builder.
        /// </summary>
        public const string ProviderType = "BlobStorage";
        private readonly IOptions<BlobStorageTrustArbitratorOptions> options;
        private readonly IBlobStorageTrustArbitratorService blobTrustArbitratorService;

        public BlobStorageTrustArbitratorServiceProvider(IOptions<BlobStorageTrustArbitratorOptions> options, IBlobStorageTrustArbitratorService blobTrustArbitratorService)
        {
            this.options = options;
            this.blobTrustArbitratorService = blobTrustArbitratorService;
        }

        /// <summary>
        /// The blob name comes from these options, while the folder comes from the options held by
        /// the service, so the two can originate from different option instances.
        /// </summary>
        private string getBlobName()
        {
            var blobName = options.Value.BlobName;

            // Both null and "" are rejected, so a missing BlobName fails before any blob storage
            // call is made.
            if (string.IsNullOrEmpty(blobName))
            {
                throw new ArgumentNullException($"The blobName for the trust arbitrator JSON must be configured");
            }

            return blobName;
        }

        public async Task<(List<JsonStandardPkis> standards, List<string> roots)> DecodeTrustArbitratorAsync()
        {
            return await blobTrustArbitratorService.Decode(getBlobName());
        }

        public async Task<ITrustArbitrator> GetTrustArbitratorAsync()
        {
            return await blobTrustArbitratorService.GetTrustArbitratorAsync(getBlobName());
        }
    }
}
