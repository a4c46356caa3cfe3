using Melsano.RestClient;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Melsano.Signer.Client
{
    /// <summary>
    /// Client of a Signer instance's REST API, on an HttpClient whose BaseAddress is the instance.
    /// Errors come back as <see cref="SignerApiException"/>.
    /// </summary>
    public class SignerClient
    {
        private readonly HttpRestClient restClient;

        public SignerClient(HttpClient httpClient, string authToken, AuthTokenTypes authTokenType = AuthTokenTypes.BearerToken)
        {
            restClient = new HttpRestClient(httpClient.BaseAddress, new SignerRestExceptionBuilder(), authToken, null, authTokenType, null, httpClient);
        }

        /// <summary>
        /// Validates the signatures of the document with the given key; throws if the instance
        /// does not know the document.
        /// </summary>
        public async Task ValidateDocumentAsync(string key)
        {
            await restClient.GetAsync($"api/documents/keys/{Uri.EscapeDataString(key)}/signatures").ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads a file; the returned upload's id is what requests refer to.
        /// </summary>
        public async Task<UploadModel> UploadFileAsync(string filename, Stream stream, string mimeType)
        {
            var fileContent = new StreamContent(stream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            using var content = new MultipartFormDataContent { { fileContent, "file", filename } };
            var response = await restClient.PostAsync("api/uploads", content).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<UploadModel>().ConfigureAwait(false);
        }

        public async Task<ImportDocumentBatchResponse> ImportDocumentsAsync(ImportDocumentBatchRequest request)
        {
            var response = await restClient.PostAsJsonAsync("api/documents/import", request).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<ImportDocumentBatchResponse>().ConfigureAwait(false);
        }
    }
}
