/*
 * Decides whether content an endpoint returns is inlined in the response model or stored and
 * handed back as a download link. Anything larger than DirectFileReturnLimit, or any call with
 * forceBlobResult set, is written under a fresh GUID name to the ReturnFiles folder. That
 * reference gets a non-persistent blob token plus an absolute /api/blobs URL carrying the token,
 * while smaller content goes straight into Content. The legacy variants make the same choice and
 * then convert the result to FileModel through ModelConverter.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// A service intended to help returning file contents from endpoints in two ways:
    /// have the file inlined in the JSON response, or returning a URL to be downloaded
    /// in a subsequent GET request.
    /// </summary>
    public class FileReturner
    {
        private readonly BlobStorage blobStorage;
        private readonly BlobTokenProvider blobTokenProvider;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<AppGeneralConfig> appConfig;
        private readonly ModelConverter modelConverter;

        public FileReturner(BlobStorage blobStorage, BlobTokenProvider blobTokenProvider, IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appConfig, ModelConverter modelConverter)
        {
            this.blobStorage = blobStorage;
            this.blobTokenProvider = blobTokenProvider;
            this.generalConfig = generalConfig;
            this.appConfig = appConfig;
            this.modelConverter = modelConverter;
        }

        /// <summary>
        /// The stream's Length must be available, so it has to be seekable; it is read from its
        /// current position and is not disposed here.
        /// </summary>
        public async Task<FileReferenceModel> GetFileReferenceAsync(Stream stream, string mimeType, bool forceBlobResult = false)
        {
            FileReferenceModel fileRef = new() {
                MimeType = mimeType,
            };

            // The limit is exclusive: with a limit of 1000, a 1000-byte stream is inlined and a
            // 1001-byte stream is stored.
            if (forceBlobResult || stream.Length > appConfig.Value.DirectFileReturnLimit) {
                string blobName = Guid.NewGuid().ToString();
                await blobStorage.PutAsync(BlobStorageFolders.ReturnFiles, blobName, stream);
                // The token is not persistent, unlike the ones FileResolver issues when storing
                // uploads.
                fileRef.BlobToken = blobTokenProvider.Issue(BlobStorageFolders.ReturnFiles, blobName, mimeType, stream.Length, persistent: false);
                // Both BlobToken and Url are set, so a client can either fetch the absolute link
                // or pass the token back.
                fileRef.Url = new Uri(generalConfig.Value.GetSiteUri(), "/api/blobs?token=" + fileRef.BlobToken).AbsoluteUri;
            }
            else {
                // The whole remaining stream is buffered in memory and copied into a new array.
                using (MemoryStream buffer = new()) {
                    await stream.CopyToAsync(buffer);
                    fileRef.Content = buffer.ToArray();
                }
            }
            // Set from the stream in both branches, so Length is filled whether the content was
            // inlined or stored.
            fileRef.Length = stream.Length;
            return fileRef;
        }

        public async Task<FileReferenceModel> GetFileReferenceAsync(byte[] content, string mimeType, bool forceBlobResult = false)
        {
            FileReferenceModel fileRef = new() {
                MimeType = mimeType,
            };
            // Same exclusive threshold as the stream overload, measured on the array length.
            if (forceBlobResult || content.Length > appConfig.Value.DirectFileReturnLimit) {
                string blobName = Guid.NewGuid().ToString();
                await blobStorage.PutAsync(BlobStorageFolders.ReturnFiles, blobName, content);
                fileRef.BlobToken = blobTokenProvider.Issue(BlobStorageFolders.ReturnFiles, blobName, mimeType, content.Length, persistent: false);
                fileRef.Url = new Uri(generalConfig.Value.GetSiteUri(), "/api/blobs?token=" + fileRef.BlobToken).AbsoluteUri;
            }
            else {
                // The caller's array is kept by reference, not copied.
                fileRef.Content = content;
            }
            fileRef.Length = content.Length;
            return fileRef;
        }

        public async Task<FileModel> GetLegacyFileAsync(Stream stream, string mimeType, bool forceBlobResult = false)
        {
            var modelConverter = this.modelConverter;
            // The choice between inline content and a stored blob is made exactly as in
            // GetFileReferenceAsync before conversion.
            var fileRef = await GetFileReferenceAsync(stream, mimeType, forceBlobResult);
            return modelConverter.ToLegacy(fileRef);
        }

        public async Task<FileModel> GetLegacyFileAsync(byte[] content, string mimeType, bool forceBlobResult = false)
        {
            var modelConverter = this.modelConverter;
            var fileRef = await GetFileReferenceAsync(content, mimeType, forceBlobResult);
            return modelConverter.ToLegacy(fileRef);
        }
    }
}
