/*
 * Turns a base64 selfie into a stored image: it checks the input, writes the decoded bytes to blob
 * storage under a new Guid, and returns a model that carries that id together with the original
 * base64 and MIME type.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class SelfieImageService
    {
        private readonly BlobStorage blobStorage;
        private readonly ExceptionBuilder exception;

        public SelfieImageService(BlobStorage blobStorage, ExceptionBuilder exception)
        {
            this.blobStorage = blobStorage;
            this.exception = exception;
        }

        public async Task<EvidenceSelfieModel> CreateAsync(SelfieModel selfie)
        {
            var (model, _) = await CreateAndGetContentAsync(selfie);
            return model;
        }

        /// <summary>
        /// Rejects a null selfie, or one with empty content or an empty MIME type, before anything
        /// is stored. Convert.FromBase64String throws on malformed base64, also before the upload.
        /// The decoded bytes are returned as well, so callers need not decode again; CreateAsync
        /// discards them.
        /// </summary>
        public async Task<(EvidenceSelfieModel, byte[])> CreateAndGetContentAsync(SelfieModel selfie)
        {
            if (selfie == null || string.IsNullOrEmpty(selfie.ContentB64) || string.IsNullOrEmpty(selfie.MimeType))
            {
                throw exception.Api(ErrorCodes.Selfie_InvalidFormat);
            }

            var model = new EvidenceSelfieModel
            {
                Id = Guid.NewGuid(),
                ContentB64 = selfie.ContentB64,
                MimeType = selfie.MimeType
            };

            var content = Convert.FromBase64String(selfie.ContentB64);

            await blobStorage.PutAsync(BlobStorageFolders.SelfieImages, model.Id.ToString(), content);

            return (model, content);
        }
    }
}
