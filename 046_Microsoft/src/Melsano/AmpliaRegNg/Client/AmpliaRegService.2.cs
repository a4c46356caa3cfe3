/*
 * Client for a remote registration API that issues and manages certificate orders, holders,
 * uploads and lookups over HTTP. Each public method checks its preconditions, builds a route and
 * an optional JSON body, then goes through postAsJsonAsync, putAsJsonAsync or getAsync down to
 * sendAsync. sendAsync adds an Accept-Language header and hands the request to an HttpRestClient
 * that is created lazily on first use. Holder files are first uploaded, or reused when they
 * already have an upload id, and are then referenced by id in the order request. Error bodies from
 * the server are turned into AmpliaRegException through this class's own IRestExceptionBuilder
 * implementation.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.Amplia.Api;
using Melsano.RestClient;
using Microsoft.Extensions.Options;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Threading;
using System.Web;
using AmpliaRegErrorModel = Melsano.AmpliaRegNg.Api.ErrorModel;
using System.IO;

namespace Melsano.AmpliaRegNg.Client
{
    /// <summary>
    /// Implements IRestExceptionBuilder as well as the service interface, so the rest client it
    /// creates can be handed this same instance to build typed exceptions from error responses.
    /// </summary>
    internal class AmpliaRegService : IAmpliaRegService, IRestExceptionBuilder
    {
        private readonly HttpClient httpClient;
        private readonly ITimeProvider timeProvider;
        /// <summary>
        /// Read through options.Value at each use. The key check and the culture lookup therefore
        /// see the current value, while endpoint, key and timeout are captured only once, when the
        /// rest client is built.
        /// </summary>
        private readonly IOptions<AmpliaRegOptions> options;
        /// <summary>
        /// Built on the first sendAsync call rather than in the constructor, so a service with no
        /// valid Endpoint can still be constructed. The default Lazy mode runs createRestClient at
        /// most once, even under concurrent first calls.
        /// </summary>
        private readonly Lazy<HttpRestClient> restClient;

        public AmpliaRegService(HttpClient httpClient, IOptions<AmpliaRegOptions> options, ITimeProvider timeProvider)
        {
            this.httpClient = httpClient;
            this.options = options;
            this.timeProvider = timeProvider;
            this.restClient = new Lazy<HttpRestClient>(createRestClient);
        }

        /// <summary>
        /// Returns the server response wrapped together with timeProvider, so the result type can
        /// compare the times it holds against the injected clock.
        /// </summary>
        public async Task<PrepareCertificateIssuingResult> PrepareCertificateIssuingAsync(PrepareCertificateIssuingRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();
            var response = await postAsJsonAsync("api/orders/issue", request, cancellationToken).ConfigureAwait(false);
            return new PrepareCertificateIssuingResult(await response.Content.ReadAsAsync<PrepareCertificateIssuingResponse>(cancellationToken).ConfigureAwait(false), timeProvider);
        }

        public async Task<PrepareCertificateIssuingResult2> PrepareCertificateIssuing2Async(PrepareCertificateIssuingRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();
            var response = await postAsJsonAsync("api/orders/v2/issue", request, cancellationToken).ConfigureAwait(false);
            return new PrepareCertificateIssuingResult2(await response.Content.ReadAsAsync<PrepareCertificateIssuingResponse2>(cancellationToken).ConfigureAwait(false), timeProvider);
        }

        /// <summary>
        /// No API-key precondition is enforced here; the request goes straight to the public
        /// agreement-signature route.
        /// </summary>
        public async Task<StartCertificateIssuingResult> StartCertificateIssuingAsync(PublicStartCertificateIssuingRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await postAsJsonAsync("api/orders/public/agreement/signature", request, cancellationToken).ConfigureAwait(false);
            return new StartCertificateIssuingResult(await response.Content.ReadAsAsync<StartCertificateIssuingResponse>(cancellationToken).ConfigureAwait(false), timeProvider);
        }

        public async Task<CompleteCertificateIssuingResponse> CompleteCertificateIssuingAsync(CompleteCertificateIssuingRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await postAsJsonAsync("api/orders/public/agreement", request, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<CompleteCertificateIssuingResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Adapts the first options shape by turning each holder file's Type into its string name.
        /// Subtype and DocumentPart keep their defaults. When HolderFiles is null the ?. yields
        /// null, which the shared method then treats as an empty list.
        /// </summary>
        public Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrderAsync<TCreatePreApprovedOrderParams>(CreatePreApprovedOrderOptions<TCreatePreApprovedOrderParams> options, CancellationToken cancellationToken = default)
            where TCreatePreApprovedOrderParams : CreatePreApprovedOrderParameters
        {
            return createPreApprovedOrderAsync(options, options.HolderFiles?.ConvertAll(fr => new HolderFileReference2 { File = fr.File, Type = fr.Type.ToString() }), cancellationToken);
        }

        public Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrderAsync<TParams>(CreatePreApprovedOrderOptions2<TParams> options, CancellationToken cancellationToken = default)
            where TParams : CreatePreApprovedOrderParameters
        {
            return createPreApprovedOrderAsync(options, options.HolderFiles, cancellationToken);
        }

        /// <summary>
        /// Shared by both CreatePreApprovedOrderAsync overloads. options.Parameters must be
        /// non-null because its Format selects the route, and an unsupported format throws
        /// NotSupportedException before the POST.
        /// </summary>
        private async Task<CreatePreApprovedOrderResponse> createPreApprovedOrderAsync<TCreatePreApprovedOrderParams>(CreatePreApprovedOrderBaseOptions<TCreatePreApprovedOrderParams> options, List<HolderFileReference2> holderFiles, CancellationToken cancellationToken = default)
            where TCreatePreApprovedOrderParams : CreatePreApprovedOrderParameters
        {
            ensureApiKeySet();

            // A null list is treated as "no files", so the Select calls below always have a
            // sequence to work on.
            if (holderFiles == null)
                holderFiles = new List<HolderFileReference2>();

            // Uploads run concurrently. Task.WhenAll returns results in input order, so uplds[i]
            // belongs to holderFiles[i], which the index-based Select below relies on. If any
            // upload fails, the awaited exception propagates and no order is posted.
            var uplds = await Task.WhenAll(holderFiles.Select(hf => uploadOrReferenceAsync(hf.File, cancellationToken)));

            var req = new CreatePreApprovedOrderRequest2<TCreatePreApprovedOrderParams>
            {
                Number = options.Number,
                CertificateType = options.CertificateType,
                HolderType = options.HolderType,
                Validity = options.Validity,
                Contact = options.Contact,
                Parameters = options.Parameters,
                HolderFiles = holderFiles.Select((f, i) =>
                    new HolderFileReferenceModel2
                    {
                        File = uplds[i],
                        Type = f.Type,
                        Subtype = f.Subtype,
                        DocumentPart = f.DocumentPart
                    })
                    .ToList(),
                NotifySubject = options.NotifySubject,
                Csr = options.Csr,
                CsrFileName = options.CsrFileName
            };
            // For Brazil the route is "api/brazil/orders/pre-approved". RegistrationAuthorityId is
            // passed as the subscriptionId, which WithSubscription attaches to the request.
            var response =
                await postAsJsonAsync(
                    $"{getTypedRouteSegment(options.Parameters.Format)}/pre-approved",
                    req,
                    cancellationToken, options.RegistrationAuthorityId)
                    .ConfigureAwait(false);

            return await response.Content.ReadAsAsync<CreatePreApprovedOrderResponse>(cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task<PreApprovedOrderResponse> GetPreApprovedOrderAsync(string number, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var response = await getAsync($"api/orders/{number}/pre-approved", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PreApprovedOrderResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Shorthand for GetOrderAsync with the Brazil parameter types, so the number "123" is
        /// fetched from "api/brazil/orders/123".
        /// </summary>
        public Task<OrderModel<BrazilOrderParameters, BrazilHolderParameters>> GetBrazilOrderAsync(string number, CancellationToken cancellationToken = default(CancellationToken))
        {
            return GetOrderAsync<BrazilOrderParameters, BrazilHolderParameters>(number, CertificateFormats.Brazil, cancellationToken);
        }

        /// <summary>
        /// The caller chooses the parameter types to deserialize into. They must match the given
        /// certificateFormat, because that format alone picks the route.
        /// </summary>
        public async Task<OrderModel<TOrderParams, THolderParams>> GetOrderAsync<TOrderParams, THolderParams>(string number, CertificateFormats certificateFormat, CancellationToken cancellationToken = default(CancellationToken))
            where TOrderParams : class
            where THolderParams : class
        {
            ensureApiKeySet();

            var response = await getAsync($"{getTypedRouteSegment(certificateFormat)}/{number}", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<OrderModel<TOrderParams, THolderParams>>(cancellationToken).ConfigureAwait(false);
        }

        public async Task<GetIssueKeyOneResponse> GetIssueKeyOneAsync(string number, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var response = await getAsync($"api/orders/{number}/issue-key-one", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<GetIssueKeyOneResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts with no body, so it calls sendAsync directly; postAsJsonAsync would reject a null
        /// request.
        /// </summary>
        public async Task<SendCertificateIssueInstructionsResult> SendCertificateIssueInstructionsAsync(string number, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var request = new HttpRequestMessage().WithMethod(HttpMethod.Post);
            var response = await sendAsync($"api/orders/{number}/notifications/certificate-issuance", request, cancellationToken).ConfigureAwait(false);

            return new SendCertificateIssueInstructionsResult(await response.Content.ReadAsAsync<SendCertificateIssueInstructionsResponse>(cancellationToken).ConfigureAwait(false), timeProvider);
        }

        /// <summary>
        /// Builds a bare GET request; headers are added later in sendAsync.
        /// </summary>
        private async Task<HttpResponseMessage> getAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get);
            return await sendAsync(requestUri, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// subscriptionId is optional and only the pre-approved order creation supplies one.
        /// </summary>
        private Task<HttpResponseMessage> postAsJsonAsync<TRequest>(string requestUri, TRequest request, CancellationToken cancellationToken = default(CancellationToken), Guid? subscriptionId = default(Guid?))
        {
            return sendAsJsonAsync(HttpMethod.Post, requestUri, request, cancellationToken, subscriptionId);
        }

        private Task<HttpResponseMessage> putAsJsonAsync<TRequest>(string requestUri, TRequest request, CancellationToken cancellationToken = default(CancellationToken), Guid? subscriptionId = default(Guid?))
        {
            return sendAsJsonAsync(HttpMethod.Put, requestUri, request, cancellationToken, subscriptionId);
        }

        /// <summary>
        /// A null body throws ArgumentNullException before any network call. The request is given
        /// its method, JSON content and optional subscription marker, in that order, and then sent.
        /// </summary>
        private async Task<HttpResponseMessage> sendAsJsonAsync<TRequest>(HttpMethod httpMethod, string requestUri, TRequest request, CancellationToken cancellationToken = default(CancellationToken), Guid? subscriptionId = default(Guid?))
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var httpRequest = new HttpRequestMessage()
                .WithMethod(httpMethod)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            return await sendAsync(requestUri, httpRequest, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Every request passes through here, including uploads and body-less POSTs, so the
        /// language header is added in one place.
        /// </summary>
        private async Task<HttpResponseMessage> sendAsync(string requestUri, HttpRequestMessage request, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A header already set by the caller is kept. Otherwise the configured Culture wins,
            // with the thread's UI culture as fallback.
            if (!request.Headers.AcceptLanguage.Any())
            {
                var culture = options.Value.Culture ?? Thread.CurrentThread.CurrentUICulture;
                // The invariant culture has an empty Name, so in that case no header is sent. A
                // culture such as "pt-BR" produces "Accept-Language: pt-BR".
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(culture.Name));
                }
            }
            return await restClient.Value.SendAsync(requestUri, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the error body as the API's error model and pairs it with the verb and URI, so the
        /// thrown AmpliaRegException names the failing call.
        /// </summary>
        async Task<Exception> IRestExceptionBuilder.BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            var data = await content.ReadAsAsync<AmpliaRegErrorModel>().ConfigureAwait(false);
            return new AmpliaRegException(verb, uri, data);
        }

        /// <summary>
        /// Runs once through the Lazy field. Endpoint must be a valid absolute URI string or the
        /// Uri constructor throws at the first request. The API key is sent using the ApiKey token
        /// type over the injected HttpClient.
        /// </summary>
        private HttpRestClient createRestClient()
        {
            return new HttpRestClient(new Uri(options.Value.Endpoint), this, options.Value.ApiKey, options.Value.Timeout, authTokenType: AuthTokenTypes.ApiKey, httpClient: httpClient);
        }

        /// <summary>
        /// Maps a certificate format to its order route prefix. Callers append further segments,
        /// for example Paraguay plus "/42/holder/pre-fill" gives
        /// "api/paraguay/orders/42/holder/pre-fill".
        /// </summary>
        private string getTypedRouteSegment(CertificateFormats format)
        {
            switch (format)
            {
                case CertificateFormats.Brazil:
                    return "api/brazil/orders";

                case CertificateFormats.Paraguay:
                    return "api/paraguay/orders";

                case CertificateFormats.CaboVerde:
                    return "api/cabo-verde/orders";

                case CertificateFormats.Ssl:
                    return "api/ssl/orders";

                // Any format not listed above, including values added to the enum later, fails
                // here before a request is built.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Yields the upload reference that an order needs: the existing id when UploadId is set,
        /// otherwise the id returned after uploading the content.
        /// </summary>
        private async Task<UploadModel> uploadOrReferenceAsync(FileReference file, CancellationToken cancellationToken = default(CancellationToken))
        {
            var model = new UploadModel();

            if (file.UploadId.HasValue)
            {
                // A file that was uploaded earlier is only referenced, so its content is not
                // opened or sent again.
                model.Id = file.UploadId.Value;
            }
            else
            {
                // Both the source stream and the multipart content are disposed once the upload
                // response has been read.
                using (var stream = await file.OpenReadAsync(cancellationToken))
                using (var formData = new MultipartFormDataContent())
                {
                    // The form carries three parts: the stream as "file" with its file name, plus
                    // separate "name" and "contentType" fields.
                    formData.Add(new StreamContent(stream), "file", file.Name);
                    formData.Add(new StringContent(file.Name), "name");
                    formData.Add(new StringContent(file.MimeType), "contentType");

                    var request = new HttpRequestMessage()
                        .WithMethod(HttpMethod.Post)
                        .WithContent(formData);
                    var response = await sendAsync("api/uploads", request, cancellationToken);
                    var data = await response.Content.ReadAsAsync<FileModel>(cancellationToken).ConfigureAwait(false);
                    model.Id = data.Id;
                }
            }

            // Name and content type come from the local reference in both branches, not from the
            // server's FileModel.
            model.Name = file.Name;
            model.ContentType = file.MimeType;

            return model;
        }

        /// <summary>
        /// Fails fast with InvalidOperationException when the key is null or empty, so no request
        /// is attempted without credentials.
        /// </summary>
        private void ensureApiKeySet()
        {
            if (string.IsNullOrEmpty(options.Value.ApiKey))
                throw new InvalidOperationException("To perform this operation, an API key must be configured");
        }

        /// <summary>
        /// The route comes from request.Parameters.Format, so Parameters must be non-null. For SSL
        /// the POST goes to "api/ssl/orders".
        /// </summary>
        public async Task<OrderCreateResponse> CreateOrderAsync<TParams>(OrderCreateRequest<TParams> request, CancellationToken cancellationToken = default(CancellationToken)) where TParams : CreateOrderParameters
        {
            ensureApiKeySet();

            var requestUri = getTypedRouteSegment(request.Parameters.Format);
            var response = await postAsJsonAsync(requestUri, request, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<OrderCreateResponse>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses PUT to the holder pre-fill route. The response body is not read; the task completes
        /// once the PUT returns.
        /// </summary>
        public async Task PreFillHolderAsync<TParams>(string number, UpdateHolderInformationRequest<TParams> request, CancellationToken cancellationToken = default(CancellationToken)) where TParams : UpdateHolderInformationParameters
        {
            ensureApiKeySet();

            var requestUri = getTypedRouteSegment(request.Parameters.Format) + "/" + number + "/holder/pre-fill";
            await putAsJsonAsync(requestUri, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A null searchParameters lists everything. Only values that are set are added to the
        /// query.
        /// </summary>
        public async Task<List<CertificateTypeSummary>> ListCertificateTypesAsync(CertificateTypeListParameters searchParameters = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            // Starts from an empty HttpValueCollection. Its ToString URL-encodes the pairs, and an
            // empty one gives "", so the route then ends in a bare "?".
            var query = createQueryString();

            if (searchParameters != null)
            {
                if (!string.IsNullOrEmpty(searchParameters.Name))
                {
                    query["name"] = searchParameters.Name;
                }

                if (searchParameters.KeyMediaType.HasValue)
                {
                    // Enum and bool values go out through ToString. For example Name "abc" with
                    // IsDisabled false gives "name=abc&isDisabled=False".
                    query["keyMediaType"] = searchParameters.KeyMediaType.Value.ToString();
                }

                if (!string.IsNullOrEmpty(searchParameters.Code))
                {
                    query["code"] = searchParameters.Code;
                }

                if (searchParameters.IsDisabled.HasValue)
                {
                    query["isDisabled"] = searchParameters.IsDisabled.Value.ToString();
                }

                if (searchParameters.StartDate.HasValue)
                {
                    // Dates are formatted through the ToIso8601DateTime extension before being
                    // placed in the query.
                    query["startDate"] = searchParameters.StartDate.Value.ToIso8601DateTime();
                }

                if (searchParameters.EndDate.HasValue)
                {
                    query["endDate"] = searchParameters.EndDate.Value.ToIso8601DateTime();
                }
            }

            var response = await getAsync($"api/certificate-types?{query}", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<List<CertificateTypeSummary>>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Converts the DateTime to a date string with ToIso8601Date and delegates to the string
        /// overload, so both overloads send the same request shape.
        /// </summary>
        public Task<RfbQueryResponse> PerformRfbQueryAsync(string cpf, DateTime birthDate, string cnpj = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return PerformRfbQueryAsync(cpf, birthDate.ToIso8601Date(), cnpj, cancellationToken);
        }

        /// <summary>
        /// cnpj is optional and stays null in the JSON body when it is not given.
        /// </summary>
        public async Task<RfbQueryResponse> PerformRfbQueryAsync(string cpf, string birthDate, string cnpj = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var request = new RfbQueryRequest { Cpf = cpf, BirthDate = birthDate, Cnpj = cnpj };
            var response = await postAsJsonAsync("api/rfb-query", request, cancellationToken).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<RfbQueryResponse>(cancellationToken).ConfigureAwait(false);
        }

        public async Task<CheckBioEnrollmentResponse> CheckBioEnrollmentAsync(string cpf, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var data = new CheckBioEnrollmentRequest{ Cpf = cpf };
            var response = await postAsJsonAsync("api/bio-enrollment-check", data, cancellationToken).ConfigureAwait(false);

            return await response.Content.ReadAsAsync<CheckBioEnrollmentResponse>(cancellationToken).ConfigureAwait(false);
        }
        /// <summary>
        /// A null searchParameters sends no filters. Otherwise the paging fields are applied first,
        /// and the dates are then added to the collection that call returns.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListOrderStatusTransitionsAsync(OrderStatusTransitionSearchParams searchParameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            ensureApiKeySet();

            var query = createQueryString();

            if (searchParameters != null)
            {
                // Reassigned because WithPaginatedSearchParams returns the collection that the
                // later date keys must go into.
                query = query.WithPaginatedSearchParams(searchParameters);
                if (searchParameters.StartDate.HasValue)
                {
                    query["startDate"] = searchParameters.StartDate.Value.ToIso8601DateTime();
                }

                if (searchParameters.EndDate.HasValue)
                {
                    query["endDate"] = searchParameters.EndDate.Value.ToIso8601DateTime();
                }
            }
            var response = await getAsync($"api/orders/status-transitions?{query}", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PaginatedSearchResponse<OrderStatusTransitionModel>>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// ParseQueryString of an empty string is used instead of a plain NameValueCollection,
        /// because this type's ToString builds an encoded query string.
        /// </summary>
        private NameValueCollection createQueryString()
        {
            return HttpUtility.ParseQueryString(string.Empty);
        }

        /// <summary>
        /// Uploads or references every file concurrently and then posts the references for the
        /// given holder type. holderFiles must be non-null here, since no empty-list fallback is
        /// applied.
        /// </summary>
        public async Task<AddHolderFilesResponse> AddHolderFilesAsync(string number, List<HolderFileReference2> holderFiles, HolderTypeReference holderType, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The WhenAll results keep input order, which the indexed Select below depends on to
            // pair each upload with its file's metadata.
            var uplds = await Task.WhenAll(holderFiles.Select(hf => uploadOrReferenceAsync(hf.File, cancellationToken)));
            var req =
                new AddHolderFilesRequest
                {
                    HolderFiles = holderFiles.Select((f, i) =>
                    new HolderFileReferenceModel2
                    {
                        File = uplds[i],
                        Type = f.Type,
                        Subtype = f.Subtype,
                        DocumentPart = f.DocumentPart
                    })
                    .ToList(),
                    HolderType = holderType
                };

            var response =
                await postAsJsonAsync(
                    $"api/orders/{number}/holder-files",
                    req,
                    cancellationToken)
                .ConfigureAwait(false);

            return await response.Content.ReadAsAsync<AddHolderFilesResponse>(cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> ValidatePhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken = default)
        {
            ensureApiKeySet();

            // The number is escaped so that characters like "+" and spaces survive in the query;
            // "+55 11" becomes "%2B55%2011".
            var response = await getAsync($"api/users/phone-number/validation?phoneNumber={Uri.EscapeDataString(phoneNumber)}", cancellationToken).ConfigureAwait(false);
            // The server's body is read directly as a JSON boolean.
            return await response.Content.ReadAsAsync<bool>(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the cancellation request to the order's cancellation route. The response body is
        /// ignored, so the task completes once the POST returns.
        /// </summary>
        public async Task CancelOrderAsync(string identifier, OrderCancelRequest request, CancellationToken cancellationToken = default)
        {
            ensureApiKeySet();
            await postAsJsonAsync($"api/orders/{identifier}/cancellation", request, cancellationToken);
        }
    }
}
