/*
 * Reads and writes a trust arbitrator JSON blob kept in the folder named by
 * BlobStorageTrustArbitratorOptions.BlobFolderName. Decode and GetTrustArbitratorAsync both open
 * the named blob and pass the result to TrustArbitratorFactory, which returns either the raw PKI
 * and root lists or a built ITrustArbitrator. SaveTrustArbitratorAsync goes the other way,
 * serializing the lists to JSON and storing the UTF-8 bytes under the same folder.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    internal class BlobStorageTrustArbitratorService : IBlobStorageTrustArbitratorService
    {
        private readonly IBlobStorage blobStorage;
        private readonly BlobStorageTrustArbitratorOptions blobOptions;

        public BlobStorageTrustArbitratorService(IBlobStorage blobStorage, IOptions<BlobStorageTrustArbitratorOptions> blobOptions)
        {
            this.blobStorage = blobStorage;
            // Only the resolved options object is kept, and every call reads the folder name from
            // it.
            this.blobOptions = blobOptions.Value;
        }

        public async Task<(List<JsonStandardPkis> standardPkis, List<string> trustedRoots)> Decode(string blobName)
        {
            // The blob name is passed through unchecked here; an empty name is rejected one level
            // up by the provider, not by this service.
            var jsonBlob = await blobStorage.OpenReadAsync(blobOptions.BlobFolderName, blobName);
            return TrustArbitratorFactory.Decode(jsonBlob);
        }

        public async Task<ITrustArbitrator> GetTrustArbitratorAsync(string blobName)
        {
            var jsonBlob = await blobStorage.OpenReadAsync(blobOptions.BlobFolderName, blobName);
            return TrustArbitratorFactory.Create(jsonBlob);
        }

        public async Task SaveTrustArbitratorAsync(string blobName, List<JsonStandardPkis> standardPkis, List<string> trustedRoots)
        {
            var jsonText = TrustArbitratorFactory.Serialize(standardPkis, trustedRoots);

            // UTF-8 encoding stores the JSON text from Serialize as bytes that OpenReadAsync can
            // later hand back to TrustArbitratorFactory.
            var jsonBlob = Encoding.UTF8.GetBytes(jsonText);

            //Saving blob in the configured folder
            await blobStorage.PutAsync(blobOptions.BlobFolderName, blobName, jsonBlob);
        }
    }
}
