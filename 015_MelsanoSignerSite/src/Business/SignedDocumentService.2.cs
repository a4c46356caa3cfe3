/*
 * Replaces a signed document's CMS content. The stream is written to a new blob under a fresh
 * Guid, then the SignedDocument is pointed at that blob and stamped with the current time.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class SignedDocumentService
    {
        private readonly BlobStorage blobStorage;

        public SignedDocumentService(BlobStorage blobStorage)
        {
            this.blobStorage = blobStorage;
        }

        /// <summary>
        /// Only the entity is changed; saving it is left to the caller.
        /// </summary>
        public async Task UpdateAsync(SignedDocument signedDocument, Stream signedFile)
        {
            var newId = Guid.NewGuid();
            await this.blobStorage.PutAndComputeDigestAsync(BlobStorageFolders.CMS, newId.ToString(), signedFile);
            signedDocument.CMSStorageId = newId.ToString();
            signedDocument.Date = DateTimeOffset.Now;
        }
    }
}
