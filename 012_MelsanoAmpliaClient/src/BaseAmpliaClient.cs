/*
 * Wraps the Amplia REST API for orders, keys, certificates, subscriptions and the interactive
 * issue procedure. Each call goes through one lazily built HttpRestClient, and the JSON response
 * is read into models. Options come from the accessor on first use and are cached, and the rest
 * client is built from them once, so both stay fixed for the life of the instance. Typed order and
 * certificate calls pick a route segment from a certificate format or a parameters type through
 * TypedApiRoutes. The issue-procedure methods share an IssueSession whose state header travels
 * with each request and must be used in order: start, optionally confirm, then complete either
 * directly or through a signed agreement.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.RestClient;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Abstract base that implements both IAmpliaService and IRestExceptionBuilder. It has no
    /// abstract members, so a subclass only supplies the HttpClient and the options accessor
    /// through the constructor.
    /// </summary>
    [Obsolete("This class is not intended to be referenced directly by client applications and may be removed in future versions")]
    public abstract class BaseAmpliaClient : IAmpliaService, IRestExceptionBuilder
    {
        /// <summary>
        /// Lowest server version that gets the v4 issue-procedure route; StartIssueProcedureAsync
        /// falls back to v3 for any reported version below it.
        /// </summary>
        private static readonly Version startIssueProcedureV4SystemSupportedVersion = new Version("3.11.0");
        /// <summary>
        /// Shared HttpClient handed to HttpRestClient when that client is built; this class does
        /// not dispose it.
        /// </summary>
        protected readonly HttpClient HttpClient;
        /// <summary>
        /// Invoked once, on the first read of Options; values the accessor would return later are
        /// not seen by this instance.
        /// </summary>
        private readonly Func<AmpliaOptions> optionsAccessor;

        private AmpliaOptions _options;
        /// <summary>
        /// Lazily loads and caches the options, running CheckEnabled on them before first use;
        /// every other member reaches the settings through here.
        /// </summary>
        protected AmpliaOptions Options => _options ?? (_options = optionsAccessor.Invoke().CheckEnabled());

        private HttpRestClient _restClient;
        /// <summary>
        /// Built on first use from the cached options: endpoint as base address, API key, timeout,
        /// culture and the injected HttpClient, with this instance passed as the
        /// IRestExceptionBuilder. Every request path in this class is written relative to that
        /// endpoint, such as 'api/orders'.
        /// </summary>
        protected HttpRestClient RestClient => _restClient ?? (_restClient = new HttpRestClient(new Uri(Options.Endpoint), this, Options.ApiKey, Options.GetTimeoutTimeSpan(), httpClient: HttpClient) { Culture = Options.GetCultureInfo() });
        /// <summary>
        /// Parses the endpoint string again on every read rather than caching a Uri.
        /// </summary>
        public Uri EndpointUri => new Uri(Options.Endpoint);

        protected string ApiKey => Options.ApiKey;

        /// <summary>
        /// Maps each certificate format to the path segment used by the typed order and certificate
        /// routes; for example Ssl becomes 'ssl' in 'api/orders/ssl/{id}'. A format absent here
        /// makes getTypedRouteSegment throw NotSupportedException. The field is protected and not
        /// readonly, so a subclass can change the map.
        /// </summary>
        protected Dictionary<CertificateFormats, string> TypedApiRoutes = new Dictionary<CertificateFormats, string>
        {
            { CertificateFormats.PkiBrazil, "pki-brazil" },
            { CertificateFormats.Ssl, "ssl" },
            { CertificateFormats.Daltalin, "daltalin" },
            { CertificateFormats.DaltalinCA, "daltalin-ca" },
            { CertificateFormats.Cie, "cie" },
            { CertificateFormats.Dalvanex, "dalvanex" },
            { CertificateFormats.Custom, "custom" },
            { CertificateFormats.PrivateID, "private-id" },
            { CertificateFormats.EcuadorCydetor, "cydetor" }
        };

        /// <summary>
        /// Only stores the dependencies; the accessor is not invoked and nothing is sent until the
        /// first API call.
        /// </summary>
        public BaseAmpliaClient(HttpClient httpClient, Func<AmpliaOptions> optionsAccessor)
        {
            this.HttpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
        }

        /// <summary>
        /// PUT with no body to the subject's personal-subscription route; the subject is placed in
        /// the path as given, without URL encoding.
        /// </summary>
        public async Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject)
        {
            var response = await RestClient.PutAsync($"api/users/subject/{subject}/personal-subscription").ConfigureAwait(false);
            return await response.Content.ReadAsAsync<SubscriptionModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Paging and filtering come from searchParams, handed to SendAsync beside the prepared GET
        /// message; subscriptionId is attached to the message through WithSubscription.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrderSummary>> ListOrdersAsync(PaginatedSearchParams searchParams = null, Guid? subscriptionId = null)
        {
            string path = "api/orders";
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, searchParams, request).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PaginatedSearchResponse<OrderSummary>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Rejects a null or empty subject before any request. The subject is URL-encoded, the bool
        /// is written by its ToString, and a null key media filter leaves the value empty; for
        /// example, excludeLocked true with no filter ends the query with
        /// '&amp;nolocked=True&amp;keymedia='.
        /// </summary>
        public async Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false, PaginatedSearchParams searchParams = null, Guid? subscriptionId = null, KeyMedia? keyMediaFilter = null)
        {
            if (string.IsNullOrEmpty(userSubject))
                throw new ArgumentException(nameof(userSubject));
            string path = $"api/orders/pending-for-user?subject={WebUtility.UrlEncode(userSubject)}&nolocked={excludeLocked}&keymedia={keyMediaFilter}";
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, searchParams, request).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PaginatedSearchResponse<OrderSummary>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Untyped legacy path: posts to the plain orders route and wraps the OrderModel result in
        /// Order.
        /// </summary>
        [Obsolete("This API is deprecated. Use CreateOrderAsync<PkiBrazilCertificateParameters>() instead.")]
        public async Task<Order> CreateOrderAsync(CreateOrderRequest request)
        {
            var response = await RestClient.PostAsJsonAsync("api/orders", request).ConfigureAwait(false);
            return new Order(await response.Content.ReadAsAsyncP<OrderModel>().ConfigureAwait(false));
        }

        /// <summary>
        /// The route comes from request.Parameters.Format at run time, not from TParameters, so the
        /// Format property decides the endpoint. A null request or null parameters are rejected
        /// before any call, and an unmapped format throws NotSupportedException.
        /// </summary>
        public async Task<Order<TParameters>> CreateOrderAsync<TParameters>(CreateOrderRequest2<TParameters> request) where TParameters : CertificateParameters
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (request.Parameters == null)
                throw new ArgumentException($"The property {nameof(request.Parameters)} cannot be null");
            string routeSegment = getTypedRouteSegment(request.Parameters.Format);
            var response = await RestClient.PostAsJsonAsync($"api/orders/{routeSegment}", request).ConfigureAwait(false);
            return new Order<TParameters>(await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false));
        }

        /// <summary>
        /// Same checks and format-based route as the typed CreateOrderAsync, but sends a PUT to the
        /// order id under the typed route.
        /// </summary>
        public async Task<Order<TParameters>> UpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request) where TParameters : CertificateParameters
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (request.Parameters == null)
                throw new ArgumentException($"The property {nameof(request.Parameters)} cannot be null");
            string routeSegment = getTypedRouteSegment(request.Parameters.Format);
            var response = await RestClient.PutAsJsonAsync($"api/orders/{routeSegment}/{orderId}", request).ConfigureAwait(false);
            return new Order<TParameters>(await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false));
        }

        /// <summary>
        /// Sends the same update to the simulation sub-route of the typed order route and discards
        /// the response body, so nothing is returned to the caller.
        /// </summary>
        public async Task SimulateUpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request) where TParameters : CertificateParameters
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (request.Parameters == null)
                throw new ArgumentException($"The property {nameof(request.Parameters)} cannot be null");
            string routeSegment = getTypedRouteSegment(request.Parameters.Format);
            await RestClient.PutAsJsonAsync($"api/orders/{routeSegment}/{orderId}/simulation", request).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads from the v2 orders route as the untyped OrderModel2 and wraps it in Order.
        /// </summary>
        public async Task<Order> GetOrderAsync(Guid orderId)
        {
            var response = await RestClient.GetAsync($"api/v2/orders/{orderId}").ConfigureAwait(false);
            return new Order(await response.Content.ReadAsAsyncP<OrderModel2>().ConfigureAwait(false));
        }

        /// <summary>
        /// Here the route comes from the compile-time TParameters through the type-based
        /// getTypedRouteSegment, because there is no request to carry a Format.
        /// </summary>
        public async Task<Order<TParameters>> GetOrderAsync<TParameters>(Guid orderId) where TParameters : CertificateParameters
        {
            string routeSegment = getTypedRouteSegment(typeof(TParameters));
            var response = await RestClient.GetAsync($"api/orders/{routeSegment}/{orderId}").ConfigureAwait(false);
            return new Order<TParameters>(await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false));
        }

        public async Task<string> GetOrderSecretAsync(Guid orderId)
        {
            var response = await RestClient.GetAsync($"api/orders/{orderId}/secret").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
        }

        public async Task<string> GetOrderIssueQRCodeDataAsync(Guid orderId)
        {
            var response = await RestClient.GetAsync($"api/orders/{orderId}/issue-qrcode-data").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the raw response bytes with no JSON parsing, unlike the QR data call that
        /// returns a deserialized string.
        /// </summary>
        public async Task<byte[]> GetOrderIssueQRCodeImageAsync(Guid orderId)
        {
            var response = await RestClient.GetAsync($"api/orders/{orderId}/issue-qrcode-image").ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Convenience overload that asks for the issue link without a return URL.
        /// </summary>
        public Task<string> GetOrderIssueLinkAsync(Guid orderId) => GetOrderIssueLinkAsync(orderId, null);

        /// <summary>
        /// The returnUrl query is appended only for a non-empty value, and it is URL-encoded.
        /// </summary>
        public async Task<string> GetOrderIssueLinkAsync(Guid orderId, string returnUrl)
        {
            var requestUri = $"api/orders/{orderId}/issue-link";
            if (!string.IsNullOrEmpty(returnUrl))
                requestUri += $"?returnUrl={WebUtility.UrlEncode(returnUrl)}";
            var response = await RestClient.GetAsync(requestUri).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
        }

        /// <summary>
        /// POST with no body; the response is not read.
        /// </summary>
        public async Task SendIssueEmailAsync(Guid orderId)
        {
            await RestClient.PostAsync($"api/orders/{orderId}/send-issue-email-request").ConfigureAwait(false);
        }

        /// <summary>
        /// POST with no body; the response is not read.
        /// </summary>
        public async Task SendIssueSmsAsync(Guid orderId)
        {
            await RestClient.PostAsync($"api/orders/{orderId}/send-issue-sms-request").ConfigureAwait(false);
        }

        /// <summary>
        /// PUT with no body to the unlock route; the response is read as OrderModel2 and wrapped in
        /// Order.
        /// </summary>
        public async Task<Order> UnlockOrderAsync(Guid orderId)
        {
            var response = await RestClient.PutAsync($"api/orders/{orderId}/unlock-request").ConfigureAwait(false);
            return new Order(await response.Content.ReadAsAsyncP<OrderModel2>().ConfigureAwait(false));
        }

        public async Task DeleteOrderAsync(Guid orderId)
        {
            await RestClient.DeleteAsync($"api/orders/{orderId}").ConfigureAwait(false);
        }

        /// <summary>
        /// Only the name is required; a null size or key store is left null in the request. The
        /// request is built as a JSON POST message so the subscription can be attached through
        /// WithSubscription before sending.
        /// </summary>
        public async Task<KeyModel> CreateRsaKeyAsync(string name, int? size = null, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
            var path = "api/keys";
            var request = new CreateKeyRequest
            {
                KeyType = KeyTypes.RSA,
                Name = name,
                Size = size,
                KeyStore = keyStore
            };
            var httpRequest = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, httpRequest).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Like CreateRsaKeyAsync, but it also requires a non-empty PIN and posts it to
        /// 'api/keys/protected'.
        /// </summary>
        public async Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
            if (string.IsNullOrEmpty(pin))
                throw new ArgumentException(nameof(pin));
            var path = "api/keys/protected";
            var request = new CreateProtectedKeyRequest
            {
                KeyType = KeyTypes.RSA,
                Name = name,
                Size = size,
                KeyStore = keyStore,
                Pin = pin
            };
            var httpRequest = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, httpRequest).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// EC keys take a curve OID instead of a size; both the name and the curve must be
        /// non-empty.
        /// </summary>
        public async Task<KeyModel> CreateECKeyAsync(string name, string curveOid, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
            if (string.IsNullOrEmpty(curveOid))
                throw new ArgumentException(nameof(curveOid));
            var path = "api/keys";
            var request = new CreateKeyRequest
            {
                KeyType = KeyTypes.EC,
                Name = name,
                Curve = curveOid,
                KeyStore = keyStore
            };
            var httpRequest = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, httpRequest).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Protected EC variant: the name, the curve and the PIN are all required before anything
        /// is sent.
        /// </summary>
        public async Task<KeyModel> CreateECKeyProtectedAsync(string name, string curveOid, string pin, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(nameof(name));
            if (string.IsNullOrEmpty(curveOid))
                throw new ArgumentException(nameof(curveOid));
            if (string.IsNullOrEmpty(pin))
                throw new ArgumentException(nameof(pin));
            var path = "api/keys/protected";
            var request = new CreateProtectedKeyRequest
            {
                KeyType = KeyTypes.EC,
                Name = name,
                Curve = curveOid,
                KeyStore = keyStore,
                Pin = pin
            };
            var httpRequest = new HttpRequestMessage()
                .WithMethod(HttpMethod.Post)
                .WithJsonContent(request)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, httpRequest).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        public async Task<KeyModel> GetKeyAsync(Guid keyId)
        {
            var path = $"api/keys/{keyId}";
            var response = await RestClient.GetAsync(path).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the digest algorithm and an optional subject name; the CSR comes back as the
        /// string body.
        /// </summary>
        public async Task<string> IssueCustomCsrAsync(Guid keyId, DigestAlgorithms digestAlgorithm, NameSpec subjectName = null)
        {
            var path = $"api/keys/{keyId}/custom-csr";
            var request = new IssueCustomCsrRequest
            {
                DigestAlgorithm = digestAlgorithm,
                SubjectName = subjectName
            };
            var response = await RestClient.PostAsJsonAsync(path, request).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<string>().ConfigureAwait(false);
        }

        /// <summary>
        /// PUT with the PIN, hash and digest algorithm to the key's signing route.
        /// </summary>
        public async Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm)
        {
            var path = $"api/keys/{keyId}/to-sign-hash";
            var request = new SignHashRequest
            {
                Pin = pin,
                Hash = hash,
                DigestAlgorithm = digestAlgorithm
            };
            var response = await RestClient.PutAsJsonAsync(path, request).ConfigureAwait(false);
            var result = await response.Content.ReadAsAsync<SignHashResponse>().ConfigureAwait(false);
            // The PIN outcome is checked before the signature is read, so a PinResult with Success
            // false throws instead of returning a signature.
            checkPinResult(result.PinResult);
            return result.Signature;
        }

        /// <summary>
        /// Throws only when a PinResult is present and Success is exactly false; for a null
        /// PinResult the expression is null == false, which is false, so the check passes.
        /// </summary>
        private void checkPinResult(PinResult pinResult)
        {
            if (pinResult?.Success == false)
                throw new IncorrectPinException(pinResult.Status);
        }

        /// <summary>
        /// The three public overloads supply either a CSR, optionally with key media, or a
        /// server-side key id; each passes null for the fields it does not use.
        /// </summary>
        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr)
        {
            return issueCertificateAsync(orderId: orderId,
                                         csr: csr,
                                         keyMedia: null,
                                         keyId: null);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia)
        {
            return issueCertificateAsync(orderId: orderId,
                                         csr: csr,
                                         keyMedia: keyMedia,
                                         keyId: null);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, Guid keyId)
        {
            return issueCertificateAsync(orderId,
                                         csr: null,
                                         keyMedia: null,
                                         keyId: keyId);
        }


        /// <summary>
        /// Builds one request from whichever of CSR, key media and key id were given, posts it to
        /// the v2 certificates route and wraps the CertificateModel2 result.
        /// </summary>
        private async Task<Certificate> issueCertificateAsync(Guid orderId, string csr, KeyMedia? keyMedia, Guid? keyId)
        {
            var request = new IssueCertificateRequest
            {
                OrderId = orderId,
                Csr = csr,
                KeyMedia = keyMedia,
                KeyId = keyId
            };
            var response = await RestClient.PostAsJsonAsync("api/v2/certificates", request).ConfigureAwait(false);
            return new Certificate(await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false));
        }

        /// <summary>
        /// First half of agreement signing outside an issue session. The server returns a session
        /// string and the document to sign; the caller signs the document and passes that session
        /// and the signature to CompleteAgreementSignatureAsync.
        /// </summary>
        public async Task<(string Session, ToSignDocumentModel Document)> StartAgreementSignatureAsync(Guid orderId, string csr, KeyMedia? keyMedia = null)
        {
            var request = new IssueCertificateRequest
            {
                OrderId = orderId,
                Csr = csr,
                KeyMedia = keyMedia
            };
            var response = await RestClient.PostAsJsonAsync("api/certificates/agreement-request", request).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsAsyncP<StartAgreementSignatureResponse>().ConfigureAwait(false);
            return (responseContent.Session, responseContent.Model);
        }

        /// <summary>
        /// Second half: posts the session and signature and returns the issued certificate.
        /// </summary>
        public async Task<Certificate> CompleteAgreementSignatureAsync(string session, byte[] signature)
        {
            var request = new CompleteAgreementSignatureRequest
            {
                Session = session,
                Signature = signature
            };
            var response = await RestClient.PostAsJsonAsync("api/certificates/signed-agreement", request).ConfigureAwait(false);
            return new Certificate(await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false));
        }

        /// <summary>
        /// validOnly is written into the query as 'True' or 'False'; paging comes from
        /// searchParams.
        /// </summary>
        public async Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams = null, bool validOnly = false, Guid? subscriptionId = null)
        {
            string path = $"api/v2/certificates?validonly={validOnly}";
            var request = new HttpRequestMessage()
                .WithMethod(HttpMethod.Get)
                .WithSubscription(subscriptionId);
            var response = await RestClient.SendAsync(path, searchParams, request).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<PaginatedSearchResponse<CertificateSummary2>>().ConfigureAwait(false);
        }

        /// <summary>
        /// fillContent is sent as a query flag on the v2 certificate route.
        /// </summary>
        public async Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent = false)
        {
            var response = await RestClient.GetAsync($"api/v2/certificates/{certificateId}?fillcontent={fillContent}").ConfigureAwait(false);
            return new Certificate(await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false));
        }

        /// <summary>
        /// Typed counterpart of GetCertificateAsync, routed by TParameters in the same way as the
        /// typed GetOrderAsync.
        /// </summary>
        public async Task<Certificate<TParameters>> GetCertificateAsync<TParameters>(Guid certId, bool fillContent = false)
            where TParameters : CertificateParameters
        {
            string routeSegment = getTypedRouteSegment(typeof(TParameters));
            var response = await RestClient.GetAsync($"api/certificates/{routeSegment}/{certId}?fillcontent={fillContent}").ConfigureAwait(false);
            return new Certificate<TParameters>(await response.Content.ReadAsAsyncP<CertificateModel2<TParameters>>().ConfigureAwait(false));
        }

        /// <summary>
        /// Revocation is a DELETE on the certificate route; no body is read.
        /// </summary>
        public async Task RevokeCertificateAsync(Guid certificateId)
        {
            await RestClient.DeleteAsync($"api/certificates/{certificateId}").ConfigureAwait(false);
        }

        /// <summary>
        /// The returned link may be relative; getAbsoluteDownloadLink resolves it against the
        /// endpoint before it is returned.
        /// </summary>
        public async Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId)
        {
            var response = await RestClient.GetAsync($"api/certificates/{certificateId}/signed-agreement-link").ConfigureAwait(false);
            string downloadLink = await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
            return getAbsoluteDownloadLink(downloadLink);
        }

        /// <summary>
        /// Opens an issue session from an order secret. The route version is chosen by first asking
        /// the server for its version: v4 by default, v3 when the reported version is below 3.11.0.
        /// The populated IssueSession, including the State captured by sendSessionRequestAsync,
        /// must be passed to every later issue-procedure call.
        /// </summary>
        public async Task<IssueSession> StartIssueProcedureAsync(string secret)
        {
            var session = new IssueSession();
            var request = new StartIssueProcedureRequest
            {
                Secret = secret
            };

            string requestVersion = "4";
            // Any failure while reading the version, including an unparsable version string, is
            // swallowed and v4 is kept. For example, 3.10.5 picks v3 and 3.11.0 picks v4; a
            // two-part 3.11 also picks v3, because its missing build number compares as -1.
            try
            {
                if (await getSystemVersionAsync() < startIssueProcedureV4SystemSupportedVersion)
                    requestVersion = "3";
            }
            catch
            {
            }

            // This first call sends no state header because the new session has no State yet; the
            // response headers fill it in.
            var r = await sendSessionRequestAsync(session: session,
                                                  requestUri: $"api/v{requestVersion}/issue-procedure",
                                                  configureRequest: x =>
                                                  {
                                                      x.WithMethod(HttpMethod.Post)
                                                       .WithJsonContent(request);
                                                  });
            var response = await r.Content.ReadAsAsyncP<StartIssueProcedureResponse4>().ConfigureAwait(false);
            // A failed start throws with the server's failure reason; Failure.Value is read only
            // on this path.
            if (!response.Success)
            {
                throw new StartIssueProcedureException(response.Failure.Value);
            }
            // The session keeps both the raw order model and a wrapped Order.
            session.OrderModel = response.Order;
            session.Order = new Order(response.Order);
            session.KeySize = response.KeySize;
            session.KeyMediaConstraints = response.KeyMediaConstraints;
            session.ConfirmAttemptsRemaining = response.ConfirmAttemptsRemaining;
            session.AgreementSignatureRequired = response.AgreementSignatureRequired;
            // For v3 the mode is set to Push whatever the response holds. For v4 it is taken from
            // the response, and a null there later lets checkConfirmedIssueSession skip the
            // confirmation requirement.
            session.ConfirmationMode = requestVersion == "3"
                ? IssueProcedureConfirmationModes.Push
                : response.ConfirmationMode;
            return session;
        }

        /// <summary>
        /// Overload that sends no app hash string.
        /// </summary>
        public Task StartIssueProcedureConfirmationAsync(IssueSession session)
        {
            return StartIssueProcedureConfirmationAsync(session, null);
        }

        /// <summary>
        /// Asks the server to send a confirmation code. The session must be valid and not yet
        /// confirmed, and a remaining-attempts count of zero stops the call before any request. The
        /// counter drops only after the send returns without throwing, so a send that throws does
        /// not use up an attempt.
        /// </summary>
        public async Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString)
        {
            checkUnconfirmedIssueSession(session);
            if (session.ConfirmAttemptsRemaining == 0)
                throw new InvalidOperationException("No more confirmation attempts can be performed on this issue session. Please start a new issue session.");
            var request = new StartConfirmIssueProcedureRequest { AppHashString = appHashString };
            await sendSessionRequestAsync(session: session,
                                          requestUri: $"api/v2/issue-procedure/confirm",
                                          configureRequest: x =>
                                          {
                                              x.WithMethod(HttpMethod.Post)
                                               .WithJsonContent(request);
                                          });
            session.ConfirmAttemptsRemaining--;
        }

        /// <summary>
        /// Checks the code the user received. A lock reported by the server marks the session
        /// locked, which makes every later session call throw OrderLockedException in
        /// checkIssueSession; success marks the session confirmed. An unsuccessful check returns
        /// false rather than throwing here.
        /// </summary>
        public async Task<bool> CompleteIssueProcedureConfirmationAsync(IssueSession session, string code)
        {
            checkUnconfirmedIssueSession(session);
            var request = new CheckConfirmIssueProcedureRequest
            {
                ConfirmCode = code
            };
            var response = await sendSessionRequestAsync(session: session,
                                                         requestUri: $"api/issue-procedure/check-confirmation",
                                                         configureRequest: x =>
                                                         {
                                                             x.WithMethod(HttpMethod.Post)
                                                              .WithJsonContent(request);
                                                         });
            var r = await response.Content.ReadAsAsyncP<CheckConfirmIssueProcedureResponse>().ConfigureAwait(false);
            if (r.CausedLock)
                session.IsLocked = true;
            if (r.Success)
                session.IsConfirmed = true;
            return r.Success;
        }

        /// <summary>
        /// The public overloads differ only in whether key media is passed.
        /// </summary>
        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr)
        {
            return completeIssueProcedureAsync(session, csr, null);
        }

        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr, KeyMedia keyMedia)
        {
            return completeIssueProcedureAsync(session, csr, keyMedia);
        }

        /// <summary>
        /// Direct completion, allowed only on a session that is confirmed, or whose confirmation
        /// mode is null, and that does not require a signed agreement. Sessions that need one must
        /// use the agreement-signature pair instead.
        /// </summary>
        private async Task<Certificate> completeIssueProcedureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
        {
            checkConfirmedIssueSession(session);
            // Checked before any request, so a session needing a signed agreement fails locally.
            if (session.AgreementSignatureRequired)
                throw new InvalidOperationException("This procedure requires that the certificate agreement be digitally signed");
            var request = new CompleteIssueProcedureRequest
            {
                Csr = csr,
                KeyMedia = keyMedia
            };
            var response = await sendSessionRequestAsync(session: session,
                                                         requestUri: $"api/issue-procedure/complete",
                                                         configureRequest: x =>
                                                         {
                                                             x.WithMethod(HttpMethod.Post)
                                                              .WithJsonContent(request);
                                                         });
            var r = await response.Content.ReadAsAsyncP<CompleteIssueProcedureResponse>().ConfigureAwait(false);
            var cert = new Certificate(r.Certificate);
            // Set only after the response is read and wrapped, so a failure before this point
            // leaves the session open for another attempt; once set, every later session call
            // throws.
            session.IsCompleted = true;
            return cert;
        }

        /// <summary>
        /// First step of the agreement path: sends the CSR and key media and returns the document
        /// the caller must sign. The session is not marked completed here, so
        /// CompleteIssueProcedureAgreementSignatureAsync can follow with the same session.
        /// </summary>
        public async Task<ToSignDocumentModel> StartIssueProcedureAgreementSignatureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
        {
            checkConfirmedIssueSession(session);
            var request = new CompleteIssueProcedureRequest
            {
                Csr = csr,
                KeyMedia = keyMedia
            };
            var response = await sendSessionRequestAsync(session: session,
                                                         requestUri: $"api/issue-procedure/agreement-request",
                                                         configureRequest: x =>
                                                         {
                                                             x.WithMethod(HttpMethod.Post)
                                                              .WithJsonContent(request);
                                                         });
            return await response.Content.ReadAsAsyncP<ToSignDocumentModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the signature over the document returned by
        /// StartIssueProcedureAgreementSignatureAsync, wraps the issued certificate and marks the
        /// session completed.
        /// </summary>
        public async Task<Certificate> CompleteIssueProcedureAgreementSignatureAsync(IssueSession session, byte[] signature)
        {
            checkConfirmedIssueSession(session);
            var request = new CompleteIssueProcedureAgreementSignatureRequest
            {
                Signature = signature,
            };
            var response = await sendSessionRequestAsync(session: session,
                                                         requestUri: $"api/issue-procedure/signed-agreement",
                                                         configureRequest: x =>
                                                         {
                                                             x.WithMethod(HttpMethod.Post)
                                                              .WithJsonContent(request);
                                                         });
            var r = await response.Content.ReadAsAsyncP<CompleteIssueProcedureResponse>().ConfigureAwait(false);
            var cert = new Certificate(r.Certificate);
            session.IsCompleted = true;
            return cert;
        }


        /// <summary>
        /// Every issue-procedure request goes through here. The session's current State goes out in
        /// the X-Issue-Session-State header, and any State and expiry the server sends back replace
        /// the session's values, so calls on one session must run one after another, each carrying
        /// the latest state.
        /// </summary>
        private async Task<HttpResponseMessage> sendSessionRequestAsync(IssueSession session, string requestUri, Action<HttpRequestMessage> configureRequest)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            var httpRequest = new HttpRequestMessage();
            if (!string.IsNullOrEmpty(session.State))
                httpRequest.Headers.Add("X-Issue-Session-State", (string)session.State);
            // The caller's callback runs after the state header is set and fills in the method and
            // body on the same message.
            configureRequest(httpRequest);
            var response = await RestClient.SendAsync(requestUri, httpRequest);
            IEnumerable<string> values;
            // Only the first header value is kept; a response without the header leaves the
            // previous State in place.
            if (response.Headers.TryGetValues("X-Issue-Session-State", out values))
                session.State = values.First();
            // The expiry header is parsed with JsonConvert, so it must be in a form Json.NET reads
            // as a DateTimeOffset.
            if (response.Headers.TryGetValues("X-Issue-Session-Expires", out values))
                session.ExpiresOn = JsonConvert.DeserializeObject<DateTimeOffset>(values.First());
            return response;
        }

        /// <summary>
        /// Used before the completion steps; a session passes when its confirmation mode is null or
        /// IsConfirmed is set.
        /// </summary>
        private void checkConfirmedIssueSession(IssueSession session)
        {
            checkIssueSession(session);
            if (session.ConfirmationMode != null && !session.IsConfirmed)
                throw new InvalidOperationException("This issue session has not been confirmed");
        }

        /// <summary>
        /// Used before the confirmation steps; a session that is already confirmed is rejected, so
        /// codes are not requested or checked again.
        /// </summary>
        private void checkUnconfirmedIssueSession(IssueSession session)
        {
            checkIssueSession(session);
            if (session.IsConfirmed)
                throw new InvalidOperationException("This issue session was already confirmed");
        }

        /// <summary>
        /// Shared checks in a fixed order: null, locked, completed, then missing State. A session
        /// that never received a State from StartIssueProcedureAsync fails the last check.
        /// </summary>
        private void checkIssueSession(IssueSession session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            if (session.IsLocked)
                throw new OrderLockedException("The order was previously locked during this issue session");
            if (session.IsCompleted)
                throw new InvalidOperationException("This issue session has been completed");
            if (string.IsNullOrEmpty(session.State))
                throw new ArgumentException("Invalid issue session");
        }

        /// <summary>
        /// Looks up the route segment; any format not in TypedApiRoutes, including one a subclass
        /// has removed, throws NotSupportedException.
        /// </summary>
        private string getTypedRouteSegment(CertificateFormats certFormat)
        {
            if (!TypedApiRoutes.TryGetValue(certFormat, out string routeSegment))
            {
                throw new NotSupportedException($"Certificate format not supported: {certFormat}");
            }
            return routeSegment;
        }

        /// <summary>
        /// Matches the exact parameters type, so a class derived from one of these types is not
        /// recognized and throws NotSupportedException. For example,
        /// typeof(CieCertificateParameters) gives Cie and then the segment 'cie'.
        /// </summary>
        private string getTypedRouteSegment(Type parametersType)
        {
            CertificateFormats certFormat;
            if (parametersType == typeof(PkiBrazilCertificateParameters))
                certFormat = CertificateFormats.PkiBrazil;
            else if (parametersType == typeof(SslCertificateParameters))
                certFormat = CertificateFormats.Ssl;
            else if (parametersType == typeof(DaltalinCertificateParameters))
                certFormat = CertificateFormats.Daltalin;
            else if (parametersType == typeof(DaltalinCACertificateParameters))
                certFormat = CertificateFormats.DaltalinCA;
            else if (parametersType == typeof(CieCertificateParameters))
                certFormat = CertificateFormats.Cie;
            else if (parametersType == typeof(DalvanexCertificateParameters))
                certFormat = CertificateFormats.Dalvanex;
            else if (parametersType == typeof(CustomCertificateParameters))
                certFormat = CertificateFormats.Custom;
            else if (parametersType == typeof(PrivateIDCertificateParameters))
                certFormat = CertificateFormats.PrivateID;
            else if (parametersType == typeof(EcuadorCydetorCertificateParameters))
                certFormat = CertificateFormats.EcuadorCydetor;
            else
            {
                throw new NotSupportedException("Certificate parameters type not supported: " + parametersType.FullName);
            }
            return getTypedRouteSegment(certFormat);
        }

        /// <summary>
        /// Reads the error body as ErrorModel. The OrderLocked code becomes an OrderLockedException
        /// carrying only the message; every other code becomes an AmpliaException with the method,
        /// URI and full error.
        /// </summary>
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            var error = await content.ReadAsAsyncP<ErrorModel>().ConfigureAwait(false);
            if (error.Code == ErrorCodes.OrderLocked)
                return new OrderLockedException(error.Message);
            return new AmpliaException(verb, uri, error);
        }

        /// <summary>
        /// An absolute link is returned unchanged. Anything else is resolved against the endpoint
        /// by the standard Uri rules, so whether the endpoint ends in a slash and whether the link
        /// starts with one decide how much of the endpoint path is kept.
        /// </summary>
        private string getAbsoluteDownloadLink(string downloadLink)
        {
            if (!Uri.IsWellFormedUriString(downloadLink, UriKind.Absolute))
                return new Uri(new Uri(Options.Endpoint), downloadLink).AbsoluteUri;
            return downloadLink;
        }

        /// <summary>
        /// Reads the server version from the system info route and keeps only the leading digits
        /// and dots of ProductVersion; for example '3.12.1-rc' becomes '3.12.1'. A value starting
        /// with any other character yields an empty string, which Version rejects by throwing, and
        /// StartIssueProcedureAsync catches that.
        /// </summary>
        private async Task<Version> getSystemVersionAsync()
        {
            var response = await RestClient.GetAsync("api/system/info");
            var responseContent = await response.Content.ReadAsAsyncP<SystemInfoModel>().ConfigureAwait(false);
            var sb = new StringBuilder();
            foreach (var c in responseContent.ProductVersion)
            {
                if (!char.IsDigit(c) && c != '.')
                    break;
                sb.Append(c);
            }
            return new Version(sb.ToString());
        }

        /// <summary>
        /// Private shape for the system info response; only ProductVersion is read.
        /// </summary>
        private class SystemInfoModel
        {
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public DateTimeOffset Timestamp { get; set; }
        }
    }
}
