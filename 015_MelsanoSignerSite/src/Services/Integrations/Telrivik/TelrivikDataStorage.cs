using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Services.Integrations.Telrivik
{
    /// <summary>
    /// Stores raw bytes in the Telrivik blob folder, keyed by the caller's id; it applies no encryption
    /// itself.
    /// </summary>
    public class TelrivikDataStorage : ITelrivikDataStorage
    {
        private readonly BlobStorage blobStorage;

        public TelrivikDataStorage(BlobStorage blobStorage)
        {
            this.blobStorage = blobStorage;
        }

        public async Task<byte[]> GetAsync(string id)
        {
            return await blobStorage.GetAsync(BlobStorageFolders.Telrivik, id);
        }

        /// <summary>
        /// Writing an existing id goes through PutAsync on the same folder and name.
        /// </summary>
        public async Task StoreAsync(string id, byte[] data)
        {
            await blobStorage.PutAsync(BlobStorageFolders.Telrivik, id, data);
        }
    }
}
