/*
 * Implements the audit operations on top of an HttpRestClient that is built lazily. Each public
 * method builds a GET or JSON POST request and passes it through sendAsync, which adds an
 * Accept-Language header, then deserializes the response body into the expected model. The service
 * is also handed to the rest client as its exception builder, which turns error bodies into
 * AuditException. Options are read when the rest client is first needed, so endpoint, key and
 * timeout are fixed from the first request on.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Melsano.Abstractions;
using Melsano.Audit.Api;
using Melsano.Audit.Api.Organizations;
using Melsano.Audit.Api.Scans;
using Melsano.Audit.Api.Workstations;
using Melsano.RestClient;
using Microsoft.Extensions.Options;

namespace Melsano.Audit.Client
{
    internal class AuditService : IAuditService, IRestExceptionBuilder
    {
        private readonly HttpClient httpClient;
        private readonly IOptions<AuditOptions> options;
        /// <summary>
        /// Deferred so that the options are not read and Endpoint is not parsed until the first
        /// request. A missing or malformed endpoint therefore fails at that point, not at
        /// construction.
        /// </summary>
        private readonly Lazy<HttpRestClient> restClient;

        public AuditService(HttpClient httpClient, IOptions<AuditOptions> options, ITimeProvider timeProvider)
        {
            this.httpClient = httpClient;
            this.options = options;
            this.restClient = new Lazy<HttpRestClient>(this.createRestClient);
        }

        private async Task<HttpResponseMessage> getAsync(string requestUri, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get);

            return await this.sendAsync(requestUri, request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// A null request is rejected before any content is built, and subscriptionId adds the
        /// subscription header only when it has a value.
        /// </summary>
        private async Task<HttpResponseMessage> postAsJsonAsync<TRequest>(string requestUri, TRequest request,
            CancellationToken cancellationToken = default, Guid? subscriptionId = default)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var httpRequest = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);

            return await this.sendAsync(requestUri, httpRequest, cancellationToken)
                .ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> sendAsync(string requestUri, HttpRequestMessage request,
            CancellationToken cancellationToken = default)
        {
            // Add the Accept-Language header if not already set
            if (!request.Headers.AcceptLanguage.Any())
            {
                // The configured culture wins, and the calling thread's UI culture is the
                // fallback. The invariant culture has an empty name, so no header is added in that
                // case.
                var culture = this.options.Value.Culture ?? Thread.CurrentThread.CurrentUICulture;

                if (!String.IsNullOrEmpty(culture.Name))
                {
                    request.Headers.AcceptLanguage.Add(
                        new StringWithQualityHeaderValue(culture.Name));
                }
            }

            // Goes through the lazily created rest client, so the first call from any method
            // creates it.
            return await this.restClient.Value.SendAsync(requestUri, request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the error body as ErrorModel and wraps it with the verb and URI. The exception is
        /// returned rather than thrown, so the caller decides when to throw it.
        /// </summary>
        async Task<Exception> IRestExceptionBuilder.BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            var spaErrorModel = await content.ReadAsAsync<ErrorModel>().ConfigureAwait(false);

            return new AuditException(verb, uri, spaErrorModel);
        }
        
        private HttpRestClient createRestClient()
        {
            // Passes the API key with the bearer token type and reuses the HttpClient injected in
            // the constructor, together with the endpoint parsed as an absolute Uri.
            return new HttpRestClient(new Uri(this.options.Value.Endpoint), this,
                this.options.Value.ApiKey, this.options.Value.Timeout,
                authTokenType: AuthTokenTypes.BearerToken,
                httpClient: this.httpClient);
        }

        /// <summary>
        /// Called before operations that need a key. StartScanAsync and CompleteScanAsync do not
        /// call it and still send their requests when no key is configured.
        /// </summary>
        private void ensureApiKeySet()
        {
            if (String.IsNullOrEmpty(this.options.Value.ApiKey))
                throw new InvalidOperationException("To perform this operation, an API key must be configured");
        }

        private NameValueCollection createQueryString()
        {
            return HttpUtility.ParseQueryString(String.Empty);
        }

        public async Task<StartScanResponse> StartScanAsync(StartScanRequest request,
            CancellationToken cancellationToken = default)
        {
            // Posts to the scan start route, which is 'api/scans/start' relative to the endpoint.
            var response = await this.postAsJsonAsync(ApiRoutes.Scans + "/start", request, cancellationToken).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<StartScanResponse>(cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<CompleteScanResponse> CompleteScanAsync(CompleteScanRequest request,
            CancellationToken cancellationToken = default)
        {
            var response = await this.postAsJsonAsync(ApiRoutes.Scans + "/complete", request, cancellationToken).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<CompleteScanResponse>(cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<ScanExportModel> SearchLastScanByThumbprint(string certificateThumbprint,
            CancellationToken cancellationToken = default)
        {
            this.ensureApiKeySet();

            // The thumbprint is joined into the path without escaping, giving
            // 'api/scans/search/<thumbprint>', so it is expected to be plain hex.
            var response = await this.getAsync(ApiRoutes.Scans + "/search/" + certificateThumbprint, cancellationToken)
                .ConfigureAwait(false);

            return await response.Content.ReadAsAsync<ScanExportModel>(cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<WorkstationModel> SearchWorkstationByThumbprint(string certificateThumprint,
            CancellationToken cancellationToken = default)
        {
            this.ensureApiKeySet();

            // Uses the same unescaped path pattern as the scan lookup, but under the workstations
            // route.
            var response = await this.getAsync(ApiRoutes.Workstations + "/search/" + certificateThumprint, cancellationToken)
                .ConfigureAwait(false);

            return await response.Content.ReadAsAsync<WorkstationModel>(cancellationToken)
                .ConfigureAwait(false);
        }
        
        public async Task<OrganizationModel> CreateOrganization(OrganizationCreateRequest request, CancellationToken cancellationToken = default)
        {
            this.ensureApiKeySet();
            
            // Posts to the organizations root route itself, with no action suffix.
            var response = await this.postAsJsonAsync(ApiRoutes.Organizations, request, cancellationToken).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<OrganizationModel>(cancellationToken)
                .ConfigureAwait(false);
        }
        
        public async Task<OrganizationModel> SearchOrganizationByIdentifier(Guid identifier, CancellationToken cancellationToken = default)
        {
            this.ensureApiKeySet();

            // A Guid formats by default in its hyphenated 36-character form, and that form is
            // placed in the path.
            var response = await this.getAsync($"{ApiRoutes.Organizations}/search/{identifier}", cancellationToken)
                .ConfigureAwait(false);
            
            return await response.Content.ReadAsAsync<OrganizationModel>(cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
