/*
 * Turns the loosely shaped FileReferenceModel into something the service can read, copy, store or
 * delete. Every public operation first classifies the reference with getReferenceType, which
 * checks Content, then BlobToken, then Url, and splits URLs into external http(s) addresses and
 * local upload paths under /api/uploads/. Blob tokens are checked by BlobTokenProvider and upload
 * paths by their access ticket before storage is touched, while failures fetching an external URL
 * surface as ApiException with InvalidFileUrl. NormalizeAsync ties these together: it fills
 * missing metadata, copies anything that is not already a blob into the Uploads folder, and swaps
 * tokens that carry an expiry for persistent ones.
 */
using System.Collections.Specialized;
using System.Net.Http.Headers;
using System.Web;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Services;
using Util = Melsano.TelreTo.Site.Classes.Util;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// A service that resolves a <see cref="FileReferenceModel"/>.
    /// </summary>
    /// <remarks>
    /// A file reference can be one of the following:
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// <para>C# byte array.</para>
    /// <para><see cref="FileReferenceModel.Content"/> != null</para>
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// <para>Reference to blob stored in this TELRETO service (valid blob token).</para>
    /// <para><see cref="FileReferenceModel.Url"/> == null and <see cref="FileReferenceModel.BlobToken"/> != null</para>
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// <para>URL to an external resource.</para>
    /// <para><see cref="FileReferenceModel.Url"/> != null and is an absolute URI</para>
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public class FileResolver
    {
        /// <summary>
        /// Only these schemes count as external URLs; any other absolute URL, such as one with a
        /// file or ftp scheme, is rejected by parseFileUri.
        /// </summary>
        private static readonly string[] SupportedUriSchemes = ["http", "https"];
        /// <summary>
        /// Serves only as a base for turning a relative upload path into a Uri whose segments and
        /// query can be read; no request is ever sent to it.
        /// </summary>
        private static readonly Uri DummyBaseUri = new("https://host");

        private readonly BlobTokenProvider blobTokenProvider;
        private readonly BlobStorage blobStorage;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILogger<FileResolver> logger;
        private readonly IAccessTicketProvider accessTicketProvider;

        public FileResolver(BlobTokenProvider blobTokenProvider, BlobStorage blobStorage, IHttpClientFactory httpClientFactory, ILogger<FileResolver> logger, IAccessTicketProvider accessTicketProvider)
        {
            this.blobTokenProvider = blobTokenProvider;
            this.blobStorage = blobStorage;
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
            this.accessTicketProvider = accessTicketProvider;
        }

        /// <summary>
        /// Normalize a <see cref="FileReferenceModel"/>.
        /// That mean:
        /// * If it's an upload reference, persist the file as blob and return an in-line blob reference;
        /// * If it's an url, use download the content of the url and return an in-line blob reference.
        /// * If it's an ephemeral blob reference, extend its lifetime and return an extended in-line blob reference.
        /// </summary>
        public async Task<FileReferenceModel> NormalizeAsync(FileReferenceModel file)
        {
            // Metadata is filled first because storeAsync copies the name and MIME type into the
            // new reference and into its token.
            await FillInfoAsync(file);
            if (!isLocal(file)) {
                // Content, external URLs and upload paths are all copied into the Uploads folder
                // under a new persistent token, so after this point the reference is always a blob
                // token.
                file = await storeAsync(file, BlobStorageFolders.Uploads);
            }

            // A valid token with an expiry is reissued as persistent with the same data and
            // metadata; a token without an expiry, or one that fails validation, is returned
            // unchanged.
            if (getReferenceType(file) == FileReferenceTypes.Blob && blobTokenProvider.TryValidate(file.BlobToken, out var blobTokenData) && blobTokenData.ExpiresOn.HasValue) {
                file = new FileReferenceModel {
                    BlobToken = blobTokenProvider.Issue(blobTokenData, persistent: true),
                    Name = file.Name,
                    Length = file.Length,
                    MimeType = file.MimeType,
                };
            }

            return file;
        }

        /// <summary>
        /// Fills missing fields of the file reference model.
        /// * Generically, inferres the MIME type from the file name;
        /// * For references to external url, makes a head request to fetch missing information
        /// * For references to local blobs with size == 0, fetches the size
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public async Task FillInfoAsync(FileReferenceModel file)
        {
            // Network work happens only when the name or the MIME type is missing; a model with
            // both set skips straight to the fallbacks below.
            if (string.IsNullOrEmpty(file.Name) || string.IsNullOrEmpty(file.MimeType)) {
                // this mainly helps whenever the 'file' object has an Url associated
                // with the headers
                if (!string.IsNullOrEmpty(file.Url)) {
                    // Any failure here, including the ApiException parseFileUri throws for a bad
                    // URL or a failing HEAD request, is logged and ignored, so filling in metadata
                    // never fails for a URL reference.
                    try {
                        var (uri, uploadRef) = parseFileUri(file);
                        // A null uri means the URL is an upload path: no request is made and only
                        // the MIME type can come from its contentType query parameter, so the name
                        // stays empty.
                        if (uri is not null) {
                            // fetch headers with a HEAD request
                            var response = await getHttpClient(uri).SendAsync(new HttpRequestMessage(HttpMethod.Head, uri));

                            if (string.IsNullOrEmpty(file.Name)) {
                                file.Name = getFileName(uri, response);
                            }

                            if (string.IsNullOrEmpty(file.MimeType)) {
                                // Left null when the response has no Content-Type header, in which
                                // case the extension-based fallback below may still set it.
                                file.MimeType = response.Content.Headers.ContentType?.MediaType;
                            }
                        }
                        else if (string.IsNullOrEmpty(file.MimeType)) {
                            file.MimeType = uploadRef.ContentType;
                        }
                    }
                    catch (Exception ex) {
                        logger.LogInformation(ex, "Error fetching headers of file referenced by url");
                        // swallow exceptions
                    }
                }
            }

            // Fallback for every reference type: the MIME type is guessed from the file name's
            // extension when nothing else supplied one.
            if (string.IsNullOrEmpty(file.MimeType) && !string.IsNullOrEmpty(file.Name) && Util.TryGetMimeMapping(file.Name, out var mimeType)) {
                file.MimeType = mimeType;
            }

            // Only for a valid blob token; an invalid token is skipped silently here and only
            // fails later, when the content is read.
            if (getReferenceType(file) == FileReferenceTypes.Blob && blobTokenProvider.TryValidate(file.BlobToken, out var blobTokenData)) {
                // The token carries the uploaded file's MIME type (its name is the blob's).
                if (string.IsNullOrEmpty(file.MimeType)) {
                    file.MimeType = blobTokenData.MimeType;
                }
                // A positive length in the token is trusted as is; zero falls back to asking blob
                // storage for the stored blob's size.
                if (blobTokenData.Length > 0) {
                    file.Length = blobTokenData.Length;
                }
                else {
                    file.Length = (await blobStorage.GetBlobInfoAsync(blobTokenData.Folder, blobTokenData.Name)).Length;
                }
            }
        }

        /// <summary>
        /// Reads through OpenReadAsync so any reference type can be stored; the GUID name keeps
        /// each stored copy distinct, and the length comes from what storage actually wrote.
        /// </summary>
        private async Task<FileReferenceModel> storeAsync(FileReferenceModel file, BlobStorageFolders blobFolder)
        {
            using var stream = await OpenReadAsync(file);

            string blobName = Guid.NewGuid().ToString();
            var blobInfo = await blobStorage.PutAndComputeDigestAsync(blobFolder, blobName, stream);

            return new FileReferenceModel {
                // persist the data in the blob storage and return a reference
                BlobToken = blobTokenProvider.Issue(blobFolder, blobName, file.MimeType, blobInfo.Length, persistent: true),
                Name = file.Name,
                Length = blobInfo.Length,
                MimeType = file.MimeType,
            };
        }

        private string getFileName(Uri uri, HttpResponseMessage headResponse)
        {
            var ContentDisposition = headResponse.Content.Headers.ContentDisposition;
            if (ContentDisposition != null) {
                if (!string.IsNullOrEmpty(ContentDisposition.FileNameStar))
                    return ContentDisposition.FileNameStar;
                if (!string.IsNullOrEmpty(ContentDisposition.FileName))
                    return ContentDisposition.FileName.Trim('"');
            }
            var fileName = uri.Segments.LastOrDefault();
            if (fileName != null) {
                if (!fileName.EndsWith('/'))
                    return fileName;
                if (fileName.Length > 1)
                    return fileName[..^1];
            }
            return null;
        }

        /// <summary>
        /// Opens a stream to read the contents of the specified file refrence.
        /// If the references is an expired blob token, throws an exception.
        /// </summary>
        /// <returns></returns>
        public async Task<Stream> OpenReadAsync(FileReferenceModel file)
        {
            // The caller owns and must dispose the returned stream; an invalid URL throws
            // ApiException from the classification, before any branch runs.
            var type = getReferenceType(file, out var uri, out var uploadReference);
            switch (type) {
                case FileReferenceTypes.Content:
                    // Wraps the existing array, so the stream reads the model's bytes directly.
                    return new MemoryStream(file.Content);
                case FileReferenceTypes.Blob:
                    // Throws when the token is invalid or expired, so storage is never opened for
                    // a bad token.
                    blobTokenProvider.EnsureValidToken(file.BlobToken, out var blobTokenData);
                    return await blobStorage.OpenReadAsync(blobTokenData.Folder, blobTokenData.Name);
                case FileReferenceTypes.Url:
                    // Any failure opening the remote stream is rethrown as ApiException with
                    // InvalidFileUrl.
                    return await tryFetchFromUrlAsync(file, () => getHttpClient(uri).GetStreamAsync(uri));
                case FileReferenceTypes.Upload:
                    // The ticket must be valid and issued for this exact blob before the Uploads
                    // folder is read.
                    ensureValidUploadAccessTicket(uploadReference);
                    return await blobStorage.OpenReadAsync(BlobStorageFolders.Uploads, uploadReference.BlobName);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the contents of the specified file reference.
        /// If the references is an expired blob token, throws an exception.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public async Task<byte[]> GetAsync(FileReferenceModel file)
        {
            // Same dispatch as OpenReadAsync, but the whole content is loaded into memory.
            var type = getReferenceType(file, out var uri, out var uploadReference);
            switch (type) {
                case FileReferenceTypes.Content:
                    // Returns the model's own array, not a copy.
                    return file.Content;
                case FileReferenceTypes.Blob: {
                    blobTokenProvider.EnsureValidToken(file.BlobToken, out var blobTokenData);
                    return await blobStorage.GetAsync(blobTokenData.Folder, blobTokenData.Name);
                }
                case FileReferenceTypes.Url:
                    return await tryFetchFromUrlAsync(file, () => getHttpClient(uri).GetByteArrayAsync(uri));
                case FileReferenceTypes.Upload:
                    ensureValidUploadAccessTicket(uploadReference);
                    return await blobStorage.GetAsync(BlobStorageFolders.Uploads, uploadReference.BlobName);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Computes the digest of the document referenced by the given file reference.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public async Task<string> GetDigestAsync(FileReferenceModel file)
        {
            using var stream = await OpenReadAsync(file);
            // The stream is disposed once the digest has been computed, whatever the reference
            // type.
            return await Util.ComputeDocumentDigestAsync(stream);
        }

        /// <summary>
        /// Persists the contents of the referenced file as a blob.
        /// </summary>
        public async Task<long> PutAsync(FileReferenceModel file, BlobStorageFolders destBlobFolder, string destBlobName)
        {
            // Content and blob tokens have direct paths; URLs and upload paths are streamed
            // through OpenReadAsync, which checks upload tickets and wraps URL failures.
            var type = getReferenceType(file);
            switch (type) {
                case FileReferenceTypes.Content: {
                    await blobStorage.PutAsync(destBlobFolder, destBlobName, file.Content);
                    // The reported length is the array length, with no round trip to storage.
                    return file.Content.Length;
                }
                case FileReferenceTypes.Blob: {
                    blobTokenProvider.EnsureValidToken(file.BlobToken, out var blobTokenData);
                    // A storage-side copy, after which the destination blob is queried so the
                    // returned length is what was actually stored.
                    await blobStorage.CopyAsync(blobTokenData.Folder, blobTokenData.Name, destBlobFolder, destBlobName);
                    var blobInfo = await blobStorage.GetBlobInfoAsync(destBlobFolder, destBlobName);
                    return blobInfo.Length;
                }
                default: {
                    using var srcStream = await OpenReadAsync(file);
                    // The computed digest is discarded; only the stored length is returned.
                    var blobInfo = await blobStorage.PutAndComputeDigestAsync(destBlobFolder, destBlobName, srcStream);
                    return blobInfo.Length;
                }
            }
        }

        /// <summary>
        /// Deletes the file (if it's a persisted resource)
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public async Task DeleteAsync(FileReferenceModel file)
        {
            // Only stored resources are removed: blob tokens and upload paths, each after
            // validation. Inline content and external URLs are left alone.
            FileReferenceTypes type = getReferenceType(file, out _, out var uploadReference);
            switch (type) {
                case FileReferenceTypes.Blob: {
                        blobTokenProvider.EnsureValidToken(file.BlobToken, out var blobTokenData);
                        await blobStorage.DeleteAsync(blobTokenData.Folder, blobTokenData.Name);
                        break;
                    }
                case FileReferenceTypes.Upload: {
                    ensureValidUploadAccessTicket(uploadReference);
                    await blobStorage.DeleteAsync(BlobStorageFolders.Uploads, uploadReference.BlobName);
                    break;
                }
                case FileReferenceTypes.Content:
                case FileReferenceTypes.Url:
                    // ignore
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Wraps every failure of the fetch, whatever its type, into an ApiException with
        /// InvalidFileUrl that names the URL and keeps the original as inner exception.
        /// </summary>
        private async Task<T> tryFetchFromUrlAsync<T>(FileReferenceModel file, Func<Task<T?>> asyncAction)
        {
            try {
                return await asyncAction();
            }
            catch (Exception ex) {
                throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Could not fetch url '{file.Url}'", ex);
            }
        }

        /// <summary>
        /// Synchronous counterpart of tryFetchFromUrlAsync with the same wrapping.
        /// </summary>
        private T tryFetchFromUrl<T>(FileReferenceModel file, Func<T?> action)
        {
            try {
                return action();
            }
            catch (Exception ex) {
                throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Could not fetch url '{file.Url}'", ex);
            }
        }

        /// <summary>
        /// If the file reference is an in-line blob reference, returns the blob information.
        /// If not, a <see cref="InvalidOperationException"/> is thrown. You should check this by calling <c>isLocal</c> first.
        /// </summary>
        public (BlobStorageFolders BlobFolder, string BlobName) GetLocalBlobReference(FileReferenceModel file)
        {
            // Only blob-token references count as local; content, URLs and upload paths throw
            // here.
            if (!isLocal(file)) {
                throw new InvalidOperationException();
            }
            // Throws when the token is invalid or expired, so the returned folder and name always
            // come from a valid token.
            blobTokenProvider.EnsureValidToken(file.BlobToken, out var blobTokenData);
            return (blobTokenData.Folder, blobTokenData.Name);
        }

        /// <summary>
        /// Upload paths are not treated as local, which is why NormalizeAsync copies them into a
        /// blob of their own.
        /// </summary>
        private bool isLocal(FileReferenceModel file)
        {
            var type = getReferenceType(file);
            return type == FileReferenceTypes.Blob;
        }

        private enum FileReferenceTypes
        {
            Content = 1,
            Blob = 2,
            Url = 3,
            Upload = 4,
        }

        private FileReferenceTypes getReferenceType(FileReferenceModel file) => getReferenceType(file, out _, out _);
        /// <summary>
        /// Precedence is Content, then BlobToken, then Url: a model with both Content and Url is
        /// treated as Content. A model with none of the three throws NotSupportedException, and a
        /// malformed Url throws ApiException from parseFileUri.
        /// </summary>
        private FileReferenceTypes getReferenceType(FileReferenceModel file, out Uri? uri, out UploadReference? uploadReference)
        {
            // The out values are cleared first so that callers see non-null values only for
            // URL-based references.
            uri = null;
            uploadReference = null;
            if (file.Content != null)
                return FileReferenceTypes.Content;
            else if (!string.IsNullOrEmpty(file.BlobToken))
                return FileReferenceTypes.Blob;
            else if (!string.IsNullOrEmpty(file.Url)) {
                (uri, uploadReference) = parseFileUri(file);
                if (uploadReference == null) {
                    return FileReferenceTypes.Url;
                }
                else {
                    return FileReferenceTypes.Upload;
                }
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Parsed form of an upload path; OriginalUrl is kept only to quote it in error messages.
        /// </summary>
        private class UploadReference
        {
            public string OriginalUrl { get; set; }
            public string BlobName { get; set; }
            public string ContentType { get; set; }
            public string AccessTicket { get; set; }
        }

        private (Uri? Url, UploadReference? Upload) parseFileUri(FileReferenceModel file)
        {
            // Upload paths are recognised by this prefix alone; any other value must be an
            // absolute http or https URL, so other relative paths are rejected.
            if (file.Url.StartsWith("/api/uploads/")) {
                return (null, extractUploadDetails(file.Url));
            }
            if (Uri.TryCreate(file.Url, UriKind.Absolute, out var uri)
                && SupportedUriSchemes.Contains(uri.Scheme)) {
                return (uri, null);
            }
            throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Bad file url: '{file.Url}'");
        }

        private UploadReference extractUploadDetails(string url)
        {
            // Requires exactly one name after the prefix: "/api/uploads/abc?access_ticket=t"
            // splits into "/", "api/", "uploads/", "abc", which is four segments and accepted,
            // whereas "/api/uploads/" (three) and "/api/uploads/a/b" (five) are rejected.
            if (!Uri.TryCreate(DummyBaseUri, url, out var uploadUri) || uploadUri.Segments.Length != 4) {
                throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Bad file url (invalid upload reference): '{url}'");
            }

            NameValueCollection urlParams = HttpUtility.ParseQueryString(uploadUri.Query);
            var blobName = uploadUri.Segments.Last();
            // A missing query parameter yields null, and a missing ticket is then rejected by
            // ensureValidUploadAccessTicket.
            var contentType = urlParams.Get("contentType");
            var accessTicket = urlParams.Get("access_ticket");
            return new UploadReference {
                OriginalUrl = url,
                BlobName = blobName,
                ContentType = contentType,
                AccessTicket = accessTicket,
            };
        }

        private HttpClient getHttpClient(Uri uri)
        {
            return httpClientFactory.CreateClient("FileResolver:" + uri.Authority);
        }

        private void ensureValidUploadAccessTicket(UploadReference upload)
        {
            // Only the target URL the ticket was issued for is used; null means the ticket did not
            // validate.
            var targetUrl = accessTicketProvider.Validate(upload.AccessTicket).Item1;
            if (targetUrl is null) {
                // loosely worded to avoid client from knowing opportunistically
                // if ticket was invalid or expired
                throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Bad file url (invalid or expired upload access ticket): '{upload.OriginalUrl}'");
            }
            // The ticket must name this exact upload path, so a ticket issued for one upload
            // cannot be used to read or delete another.
            if (targetUrl != "/api/uploads/" + upload.BlobName) {
                throw new ApiException(ErrorCodesV2.InvalidFileUrl, $"Bad file url (upload access ticket mismatch): '{upload.OriginalUrl}'");
            }
        }
    }
}
