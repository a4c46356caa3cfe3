/*
 * Wraps the scanner service's REST endpoints for scan sessions and documents. Each public method
 * builds a relative path (and, for some, a request message with a JSON body or subscription
 * header), sends it through a REST client that is built lazily, and reads the response body as a
 * JSON model or as raw bytes. Options come from the accessor on first use and are checked then, so
 * a disabled or unconfigured setup throws on the first request rather than at construction. The
 * client passes itself to the REST client as its IRestExceptionBuilder. ScanSession and Document
 * objects returned here keep a reference to this client and call back into it for content and
 * links.
 */
using Melsano.RestClient;
using Melsano.Scanner.Api;
using Melsano.Scanner.Api.Documents;
using Melsano.Scanner.Api.ScanSession;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Melsano.Scanner.Client
{
    [Obsolete("This class is not intended to be referenced directly by client applications and may be removed in future versions")]
    public abstract class BaseScannerClient : IScannerService, IRestExceptionBuilder
    {
        protected readonly HttpClient HttpClient;
        private readonly Func<ScannerOptions> optionsAccessor;

        /// <summary>
        /// The accessor runs once and its result is cached, so later changes to the options source
        /// are not seen. CheckEnabled throws InvalidOperationException if the options are disabled
        /// or if both Endpoint and ApiKey are empty.
        /// </summary>
        protected ScannerOptions Options => _options ?? (_options = optionsAccessor().CheckEnabled());

        /// <summary>
        /// Reading this property reads Options, so it triggers the enabled/configured check. new
        /// Uri(Options.Endpoint) throws if the endpoint is not an absolute URI. The timeout is null
        /// when Options.Timeout is empty.
        /// </summary>
        protected HttpRestClient RestClient => _restClient ?? (_restClient = new HttpRestClient(
            new Uri(Options.Endpoint),
            this,
            Options.ApiKey,
            Options.GetTimeoutTimeSpan(),
            AuthTokenTypes.BearerToken,
            null,
            HttpClient
            ));
        
        private ScannerOptions _options = null;
        private HttpRestClient _restClient = null;
        /// <summary>
        /// Only session creation with CreateScanSessionRequest2 uses the v2 path. Sessions are
        /// always read back through this v1 path.
        /// </summary>
        private const string ScanSessionsApi = "api/scan-sessions";
        private const string ScanSessionsApiV2 = "api/v2/scan-sessions";
        private const string DocumentsApi = "api/documents";

        /// <summary>
        /// Nothing is read from the options here, so an invalid configuration is only detected when
        /// Options or RestClient is first used.
        /// </summary>
        internal BaseScannerClient(HttpClient httpClient, Func<ScannerOptions> optionsAccessor)
        {
            this.HttpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
        }

        // CreateScanSession v1
        public Task<CreateScanSessionResponse> CreateScanSessionAsync(
            string returnUrl,
            bool multifile = false,
            MetadataPresets metadataPresets = null,
            Guid? subscriptionId = null
        ) =>
            CreateScanSessionAsync(new CreateScanSessionRequest
            {
                ReturnUrl = returnUrl,
                Multifile = multifile,
                MetadataPresets = metadataPresets
            }, subscriptionId);

        // CreateScanSession v1
        public async Task<CreateScanSessionResponse> CreateScanSessionAsync(CreateScanSessionRequest request, Guid? subscriptionId = null)
        {
            // The subscription header is added only when subscriptionId has a value; otherwise the
            // request carries no subscription header.
            var httpRequestMessage = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);

            var response = await RestClient.SendAsync(ScanSessionsApi, httpRequestMessage).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<CreateScanSessionResponse>().ConfigureAwait(false);
        }

        // CreateScanSession v2
        public async Task<CreateScanSessionResponse> CreateScanSessionAsync(CreateScanSessionRequest2 request, Guid? subscriptionId = null)
        {
            var httpRequestMessage = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);

            var response = await RestClient.SendAsync(ScanSessionsApiV2, httpRequestMessage).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<CreateScanSessionResponse>().ConfigureAwait(false);
        }

        public async Task<ScanSession> GetScanSessionAsync(Guid scanSessionId)
        {
            var response = await RestClient
                .GetAsync($"{ScanSessionsApi}/{scanSessionId}")
                .ConfigureAwait(false);
            var model = await response.Content.ReadAsAsync<ScanSessionModel>().ConfigureAwait(false);

            return new ScanSession(this, model);
        }

        public async Task<Document> GetDocumentAsync(Guid documentId)
        {
            var response = await RestClient
                .GetAsync($"{DocumentsApi}/{documentId}")
                .ConfigureAwait(false);
            var model = await response.Content.ReadAsAsync<DocumentModel>().ConfigureAwait(false);

            return new Document(this, model);
        }

        public async Task<string> GetDocumentDownloadLinkAsync(Guid documentId)
        {
            var response = await RestClient
                .GetAsync($"{DocumentsApi}/{documentId}/file-link")
                .ConfigureAwait(false);

            // The server may return a relative link, which is resolved against the configured
            // endpoint before it is returned.
            var serverDownloadLink = await response.Content.ReadAsAsync<string>();

            return getAbsoluteDownloadLink(serverDownloadLink);
        }

        public async Task<Stream> OpenReadDocumentAsync(Guid documentId)
        {
            // There are two round trips: the link is fetched through RestClient, then the file is
            // streamed with the shared HttpClient directly. GetStreamAsync throws
            // HttpRequestException on a non-success status.
            var link = await GetDocumentDownloadLinkAsync(documentId);

            return await HttpClient.GetStreamAsync(link);
        }

        public async Task<byte[]> GetDocumentContentAsync(Guid documentId)
        {
            var response = await RestClient
                .GetAsync($"{DocumentsApi}/{documentId}/content")
                .ConfigureAwait(false);

            // The whole body is buffered in memory. For large files, OpenReadDocumentAsync streams
            // the content instead.
            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<string> GetDocumentMetadataFileDownloadLinkAsync(Guid documentId)
        {
            var response = await RestClient
                .GetAsync($"{DocumentsApi}/{documentId}/metadata-file-link")
                .ConfigureAwait(false);

            var serverDownloadLink = await response.Content.ReadAsAsync<string>();

            return getAbsoluteDownloadLink(serverDownloadLink);
        }

        public async Task<Stream> OpenReadDocumentMetadataFileAsync(Guid documentId)
        {
            var link = await GetDocumentMetadataFileDownloadLinkAsync(documentId);

            return await HttpClient.GetStreamAsync(link);
        }

        public async Task<byte[]> GetDocumentMetadataFileContentAsync(Guid documentId)
        {
            var response = await RestClient
                .GetAsync($"{DocumentsApi}/{documentId}/metadata-content")
                .ConfigureAwait(false);

            return await response.Content.ReadAsByteArrayAsync();
        }

        public async Task<DocumentLookupResponse> GetDocumentByUidAsync(string uid, Guid? subscriptionId = null)
        {
            var httpRequestMessage = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get)
                .WithSubscription(subscriptionId);

            // The uid is URL-encoded so characters in it cannot break the query string; for
            // example "a b&c" becomes "a+b%26c".
            var response = await RestClient.SendAsync("api/documents?uid=" + WebUtility.UrlEncode(uid), httpRequestMessage).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<DocumentLookupResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Turns an error response body into a ScannerException that carries the request's verb and
        /// URI along with the parsed ErrorModel.
        /// </summary>
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            var errorModel = await content.ReadAsAsyncP<ErrorModel>().ConfigureAwait(false);
            return new ScannerException(verb, uri, errorModel);
        }

        private string getAbsoluteDownloadLink(string downloadLink)
        {
            // If the received download link is not absolute, add injected Endpoint prefix:
            return !Uri.IsWellFormedUriString(downloadLink, UriKind.Absolute) ?
                new Uri(new Uri(Options.Endpoint), downloadLink).AbsoluteUri :
                downloadLink;
        }
    }
}
