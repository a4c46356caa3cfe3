/*
 * Implements the client side of a certificate REST API. Each public method builds a route,
 * optionally a JSON body and a subscription header, sends the request through the lazily built
 * RestClient, and wraps the reply model in a client type such as Order or Certificate. Typed order
 * and certificate calls pick their route segment from a certificate format through TypedApiRoutes.
 * The issue-procedure methods form a stateful sequence over an IssueSession: start, confirm by
 * code when a mode is set, then complete either directly or through a signed agreement.
 * SendSessionRequestAsync carries the session state header in both directions along that sequence.
 * BuildExceptionAsync maps error bodies to exceptions, and the class passes itself to
 * HttpRestClient when that client is built.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Notifications;
using Melsano.RestClient;
using Melsano.Spa.Api;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Client
{
    internal partial class AmpliaService : IAmpliaService, IRestExceptionBuilder
    {
        /// <summary>
        /// Only stores the HTTP client and the options factory. Options are not read here, so a
        /// failing factory or disabled options surface on the first call that touches Options or
        /// RestClient, not at construction.
        /// </summary>
        public AmpliaService(
            HttpClient httpClient,
            Func<AmpliaOptions> optionsAccessor
            )
        {
            this.HttpClient = httpClient;
            this.optionsAccessor = optionsAccessor;
        }

        public async Task<SubscriptionModel> GetOrCreatePersonalSubscriptionAsync(string subject)
        {
            // Sends a PUT with no body to the subject's personal-subscription route and
            // deserializes the reply as a SubscriptionModel. No subscription header is attached.
            var response = await RestClient.PutAsync($"api/users/subject/{subject}/personal-subscription", null).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<SubscriptionModel>().ConfigureAwait(false);
        }



        /// <summary>
        /// Shorthand for GetCAAsync(id, false) with no cancellation token, so the CA comes back
        /// without its content.
        /// </summary>
        public Task<CAModel> GetCAAsync(Guid id)
        {
            return GetCAAsync(id, false);
        }

        public async Task<CAModel> GetCAAsync(Guid id, bool fillContent, CancellationToken cancellationToken = default(CancellationToken))
        {
            // C# interpolates the bool as "True" or "False", so the query reads fillContent=True
            // or fillContent=False.
            var response = await RestClient.GetAsync($"api/cas/{id}?fillContent={fillContent}", cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<CAModel>(cancellationToken).ConfigureAwait(false);
        }

        public async Task<byte[]> GetCACertificateChainFileAsync(CAModel ca, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Requests the URL carried on the CA model instead of building a route. The caller
            // must therefore pass a model whose CertificateChainUrl is set, for example one
            // returned by GetCAAsync. The body comes back as raw bytes with no parsing.
            var response = await RestClient.GetAsync(ca.CertificateChainUrl, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }




        public async Task<PaginatedSearchResponse<OrderSummary>> ListOrdersAsync(PaginatedSearchParams searchParams = null, Guid? subscriptionId = default(Guid?))
        {
            var uri = "api/orders";
            // The subscription header comes from the argument when given, otherwise from
            // Options.DefaultSubscriptionId. The message carries only the method and header;
            // RestClient.SendAsync joins it with the route and searchParams.
            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Get).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId);
            var response = await RestClient.SendAsync(uri, searchParams, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PaginatedSearchResponse<OrderSummary>>().ConfigureAwait(false);
        }

        public async Task<PaginatedSearchResponse<OrderSummary>> ListOrdersPendingForUserAsync(string userSubject, bool excludeLocked = false, PaginatedSearchParams searchParams = null, Guid? subscriptionId = default(Guid?), KeyMedia? keyMediaFilter = default(KeyMedia?))
        {

            // A null or empty subject is rejected before any request is built. The exception
            // message holds only the parameter name.
            if (string.IsNullOrEmpty(userSubject))
            {

                throw new ArgumentException("userSubject");
            }

            // Example: subject "a b", excludeLocked false and no key media give
            // subject=a+b&nolocked=False&keymedia= . WebUtility.UrlEncode turns the space into
            // "+", and a null KeyMedia interpolates as an empty string.
            var uri = $"api/orders/pending-for-user?subject={WebUtility.UrlEncode(userSubject)}&nolocked={excludeLocked}&keymedia={keyMediaFilter}";
            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Get).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId);
            var response = await RestClient.SendAsync(uri, searchParams, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<PaginatedSearchResponse<OrderSummary>>().ConfigureAwait(false);
        }



        /// <summary>
        /// Posts the older request shape to the untyped api/orders route and wraps the reply in the
        /// non-generic Order.
        /// </summary>
        [Obsolete("This API is deprecated. Use CreateOrderAsync<PkiBrazilCertificateParameters>() instead.")]
        public async Task<Order> CreateOrderAsync(CreateOrderRequest request)
        {
            var response = await RestClient.PostAsJsonAsync("api/orders", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel>().ConfigureAwait(false);
            return new Order(responseModel);
        }

        public async Task<Order<TParameters>> CreateOrderAsync<TParameters>(CreateOrderRequest2<TParameters> request)
            where TParameters : CertificateParameters
        {
            // Both null checks run before the route lookup, because the lookup dereferences
            // Parameters.
            if (request == null) throw new ArgumentNullException("request");
            if (request.Parameters == null) throw new ArgumentException("The property Parameters cannot be null");
            // The segment comes from the runtime Parameters.Format, not from TParameters. For
            // PkiBrazil the post goes to api/orders/pki-brazil. A format with no entry in
            // TypedApiRoutes throws NotSupportedException before anything is sent.
            var typedRoute = getTypedRouteSegment(request.Parameters.Format);
            var response = await RestClient.PostAsJsonAsync("api/orders/" + typedRoute, request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false);
            return new Order<TParameters>(responseModel);
        }

        public async Task<Order> CreateOrderAsync(CreateOrderRequest2 request)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (request.Parameters == null) throw new ArgumentException("The property Parameters cannot be null");
            // Parameters is typed loosely in this request, so the runtime type test takes the
            // place of a generic constraint. The body goes to api/v2/orders with no format
            // segment.
            if (!(request.Parameters is CertificateParameters)) throw new ArgumentException("The property Parameters must be subclass of CertificateParameters");
            var response = await RestClient.PostAsJsonAsync("api/v2/orders", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2>().ConfigureAwait(false);
            return new Order(responseModel);
        }

        public async Task<Order<TParameters>> UpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters : CertificateParameters
        {
            if (request == null) throw new ArgumentNullException("request");
            if (request.Parameters == null) throw new ArgumentException("The property Parameters cannot be null");
            string typedRoute = getTypedRouteSegment(request.Parameters.Format);
            // The route is api/orders/{segment}/{orderId}, with the segment again taken from the
            // request's format. Example: an Ssl update of order X goes to api/orders/ssl/X.
            var response = await RestClient.PutAsJsonAsync($"api/orders/{typedRoute}/{orderId}", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false);
            return new Order<TParameters>(responseModel);
        }

        public async Task SimulateUpdateOrderAsync<TParameters>(Guid orderId, UpdateOrderRequest<TParameters> request)
            where TParameters : CertificateParameters
        {
            if (request == null) throw new ArgumentNullException("request");
            if (request.Parameters == null) throw new ArgumentException("The property Parameters cannot be null");
            string typedRoute = getTypedRouteSegment(request.Parameters.Format);
            // Uses the same route as UpdateOrderAsync plus /simulation. The reply body is never
            // read, so the method either completes or throws.
            var response = await RestClient.PutAsJsonAsync($"api/orders/{typedRoute}/{orderId}/simulation", request).ConfigureAwait(false);
        }

        public async Task<Order> GetOrderAsync(Guid orderId)
        {
            // Untyped read through the v2 route. The reply is wrapped exactly like the result of
            // the non-generic CreateOrderAsync.
            var response = await RestClient.GetAsync($"api/v2/orders/{orderId}").ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2>().ConfigureAwait(false);
            return new Order(responseModel);
        }

        public async Task<Order<TParameters>> GetOrderAsync<TParameters>(Guid orderId)
            where TParameters : CertificateParameters
        {
            // There is no request object to inspect here, so the segment is derived from
            // TParameters itself through the type-to-format chain below.
            var typedRoute = getTypedRouteSegment(typeof(TParameters));
            var response = await RestClient.GetAsync($"api/orders/{typedRoute}/{orderId}").ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2<TParameters>>().ConfigureAwait(false);
            return new Order<TParameters>(responseModel);
        }

        public async Task<string> GetOrderSecretAsync(Guid orderId)
        {
            // Deserializes the reply body as a single string.
            var response = await RestClient.GetAsync($"api/orders/{orderId}/secret").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
        }

        public async Task<string> GetOrderIssueQRCodeDataAsync(Guid orderId)
        {
            // Returns the QR code payload as a string. GetOrderIssueQRCodeImageAsync returns the
            // rendered image instead.
            var response = await RestClient.GetAsync($"api/orders/{orderId}/issue-qrcode-data").ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);
        }

        public async Task<byte[]> GetOrderIssueQRCodeImageAsync(Guid orderId)
        {
            // Returns the image body as raw bytes with no parsing.
            var response = await RestClient.GetAsync($"api/orders/{orderId}/issue-qrcode-image").ConfigureAwait(false);
            return await response.Content.ReadAsByteArrayAsync();
        }

        public Task<String> GetOrderIssueLinkAsync(Guid orderId)
        {
            // Calls the overload with a null return URL, so no query string is added.
            return GetOrderIssueLinkAsync(orderId, null);
        }

        public async Task<String> GetOrderIssueLinkAsync(Guid orderId, string returnUrl)
        {
            var uri = $"api/orders/{orderId}/issue-link";
            // returnUrl is appended only when it is non-empty. It is URL-encoded so that its own
            // slashes, question mark and ampersands stay inside a single parameter value.
            if (!string.IsNullOrEmpty(returnUrl))
            {
                //encode URL
                uri += "?returnUrl=" + WebUtility.UrlEncode(returnUrl);
            }

            var response = await RestClient.GetAsync(uri).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);

            return responseModel;
        }

        public async Task SendIssueEmailAsync(Guid orderId)
        {
            // POST with no body. The reply is not read.
            await RestClient.PostAsync($"api/orders/{orderId}/send-issue-email-request", null).ConfigureAwait(false);
        }

        public Task SendIssueSmsAsync(Guid orderId)
        {
            // Sends attempt number 0 when none is given.
            return SendIssueSmsAsync(orderId, 0);
        }

        public async Task SendIssueSmsAsync(Guid orderId, int smsAttemptNumber)
        {
            var request = new SendSmsRequest { AttemptNumber = smsAttemptNumber };
            // The attempt number travels in the JSON body to the v2 route. The reply is ignored.
            await RestClient.PostAsJsonAsync($"api/v2/orders/{orderId}/send-issue-sms-request", request).ConfigureAwait(false);
        }

        public async Task<Order> UnlockOrderAsync(Guid orderId)
        {
            // PUT with no body. The reply is parsed as the v2 order model, so the caller gets the
            // order as it stands after the unlock request.
            var response = await RestClient.PutAsync($"api/orders/{orderId}/unlock-request", null).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<OrderModel2>().ConfigureAwait(false);
            return new Order(responseModel);
        }

        public async Task DeleteOrderAsync(Guid orderId)
        {
            // DELETE on the order route. Nothing is read from the reply.
            await RestClient.DeleteAsync($"api/orders/{orderId}").ConfigureAwait(false);
        }

        public async Task<KeyModel> CreateRsaKeyAsync(string name, int? size = null, string keyStore = null, Guid? subscriptionId = null)
        {
            // Only name is required. Size and keyStore go into the body as given, null included,
            // while the subscription falls back to Options.DefaultSubscriptionId.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            var uri = "api/keys";

            var payload = new CreateKeyRequest
            {
                KeyType = KeyTypes.RSA,
                Name = name,
                Size = size,
                KeyStore = keyStore
            };

            // Key creation builds the message itself so the subscription header can sit next to
            // the JSON body, which the PostAsJsonAsync calls used for orders cannot carry.
            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Post).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId).WithJsonContent(payload);

            var response = await RestClient.SendAsync(uri, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        public async Task<KeyModel> CreateRsaKeyProtectedAsync(string name, string pin, int? size = null, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            if (string.IsNullOrEmpty(pin))
            {
                // The pin is checked only for emptiness and is then sent inside the request body
                // to the protected route.
                throw new ArgumentException("pin");
            }

            var uri = "api/keys/protected";

            var payload = new CreateProtectedKeyRequest
            {
                KeyType = KeyTypes.RSA,
                Name = name,
                Size = size,
                KeyStore = keyStore,
                Pin = pin,
            };

            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Post).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId).WithJsonContent(payload);

            var response = await RestClient.SendAsync(uri, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        public async Task<KeyModel> CreateECKeyAsync(string name, string curveOid, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            // EC keys take a curve OID in place of a size. Name is checked first, so when both
            // values are empty the exception names "name".
            if (string.IsNullOrEmpty(curveOid))
            {
                throw new ArgumentException("curveOid");
            }

            var uri = "api/keys";

            var payload = new CreateKeyRequest
            {
                KeyType = KeyTypes.EC,
                Name = name,
                Curve = curveOid,
                KeyStore = keyStore
            };

            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Post).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId).WithJsonContent(payload);

            var response = await RestClient.SendAsync(uri, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Protected EC variant. Name, curveOid and pin are checked in that order, and the first
        /// empty one names the exception.
        /// </summary>
        public async Task<KeyModel> CreateECKeyProtectedAsync(string name, string curveOid, string pin, string keyStore = null, Guid? subscriptionId = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            if (string.IsNullOrEmpty(curveOid))
            {
                throw new ArgumentException("curveOid");
            }

            if (string.IsNullOrEmpty(pin))
            {
                throw new ArgumentException("pin");
            }

            var uri = "api/keys/protected";

            var payload = new CreateProtectedKeyRequest
            {
                KeyType = KeyTypes.EC,
                Name = name,
                Curve = curveOid,
                KeyStore = keyStore,
                Pin = pin
            };

            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Post).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId).WithJsonContent(payload);

            var response = await RestClient.SendAsync(uri, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        public async Task<KeyModel> GetKeyAsync(Guid keyId)
        {
            // Plain GET with no subscription header, unlike key creation.
            var uri = $"api/keys/{keyId}";
            var response = await RestClient.GetAsync(uri).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<KeyModel>().ConfigureAwait(false);
        }

        public async Task<string> IssueCustomCsrAsync(Guid keyId, DigestAlgorithms digestAlgorithm, NameSpec subjectName = null)
        {
            var uri = $"api/keys/{keyId}/custom-csr";
            // subjectName may be null and is sent as given, together with the digest algorithm.
            // The CSR comes back as a string.
            var request = new IssueCustomCsrRequest
            {
                DigestAlgorithm = digestAlgorithm,
                SubjectName = subjectName
            };
            var response = await RestClient.PostAsJsonAsync(uri, request).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<string>().ConfigureAwait(false);
        }

        public async Task<byte[]> SignHashWithKeyAsync(Guid keyId, string pin, byte[] hash, DigestAlgorithms digestAlgorithm)
        {
            var uri = $"api/keys/{keyId}/to-sign-hash";
            var request = new SignHashRequest
            {
                Pin = pin,
                Hash = hash,
                DigestAlgorithm = digestAlgorithm
            };
            // The hash and pin go in a PUT body. The pin is not checked locally, so a wrong pin is
            // detected only through the PinResult in the reply.
            var response = await RestClient.PutAsJsonAsync(uri, request).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsync<SignHashResponse>().ConfigureAwait(false);
            // Runs before the signature is returned, so an explicit PIN failure surfaces as
            // IncorrectPinException instead of a return value.
            checkPinResult(model.PinResult);
            return model.Signature;
        }

        public async Task<byte[]> DecryptWithKeyAsync(Guid keyId, string pin, byte[] ciphertext, EncryptionAlgorithms algorithm)
        {
            var uri = $"api/keys/{keyId}/ciphertext";
            // The ciphertext is wrapped with its algorithm in the same model type the batch call
            // takes as input.
            var request = new DecryptRequest
            {
                Cipher = new CipherAlgorithmAndValueModel
                {
                    Algorithm = algorithm,
                    Value = ciphertext
                },
                Pin = pin
            };
            var response = await RestClient.PutAsJsonAsync(uri, request).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsync<DecryptResponse>().ConfigureAwait(false);
            checkPinResult(model.PinResult);
            return model.Plaintext;
        }

        public async Task<List<byte[]>> DecryptBatchWithKeyAsync(Guid keyId, string pin, IEnumerable<CipherAlgorithmAndValueModel> items)
        {
            var uri = $"api/keys/{keyId}/ciphertext-batch";
            // items is enumerated once into a list. A null sequence makes ToList throw
            // ArgumentNullException before any request is sent.
            var request = new DecryptBatchRequest
            {
                Pin = pin,
                Ciphers = items.ToList()
            };
            var response = await RestClient.PutAsJsonAsync(uri, request).ConfigureAwait(false);
            var model = await response.Content.ReadAsAsync<DecryptBatchResponse>().ConfigureAwait(false);
            checkPinResult(model.PinResult);
            // The plaintexts are returned as the server lists them. This code neither reorders
            // them nor counts them against the input.
            return model.Plaintexts;
        }

        private void checkPinResult(PinResult pinResult)
        {
            // Only an explicit Success of false throws, carrying the status. A null PinResult
            // gives a null comparison, which is not equal to false, so it passes.
            if (pinResult?.Success == false)
            {
                throw new IncorrectPinException(pinResult.Status);
            }
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr)
        {
            // CSR path: keyMedia and keyId stay null.
            return issueCertificateAsync(orderId, csr, null, null);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, string csr, KeyMedia keyMedia)
        {
            // Same CSR path, with the key media recorded in the request.
            return issueCertificateAsync(orderId, csr, keyMedia, null);
        }

        public Task<Certificate> IssueCertificateAsync(Guid orderId, Guid keyId)
        {
            // Server-held key path: the key id replaces the CSR, which is sent as null.
            return issueCertificateAsync(orderId, null, null, keyId);
        }

        private async Task<Certificate> issueCertificateAsync(Guid orderId, string csr, KeyMedia? keyMedia, Guid? keyId)
        {
            // Shared body of the three overloads. Unset fields are serialized as null, and the v2
            // certificate model in the reply is wrapped in Certificate.
            var request = new IssueCertificateRequest()
            {
                OrderId = orderId,
                Csr = csr,
                KeyMedia = keyMedia,
                KeyId = keyId
            };

            var response = await RestClient.PostAsJsonAsync("api/v2/certificates", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false);
            return new Certificate(responseModel);
        }

        public async Task<IssuePkcs12CertificateResult> IssuePkcs12CertificateAsync(Guid orderId, string password, int? keySize = null)
        {
            // The password and the optional key size go to the pkcs12 route, and the result wraps
            // the reply model.
            var request = new IssuePkcs12CertificateRequest()
            {
                OrderId = orderId,
                Password = password,
                KeySize = keySize
            };

            var response = await RestClient.PostAsJsonAsync("api/certificates/pkcs12", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<IssuePkcs12CertificateResponse>().ConfigureAwait(false);
            return new IssuePkcs12CertificateResult(responseModel);
        }

        public async Task<IssueSoftwareCertificateResult> IssueSoftwareCertificateAsync(Guid orderId, string password = null, int? keySize = null)
        {
            // Same shape as the PKCS#12 call but aimed at the software route, and the password is
            // optional here.
            var request = new IssueSoftwareCertificateRequest()
            {
                OrderId = orderId,
                Password = password,
                KeySize = keySize
            };

            var response = await RestClient.PostAsJsonAsync("api/certificates/software", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<IssueSoftwareCertificateResponse>().ConfigureAwait(false);
            return new IssueSoftwareCertificateResult(responseModel);
        }

        /// <summary>
        /// First of two steps: the reply holds a session string and a document to sign. The caller
        /// signs the document and passes both values to CompleteAgreementSignatureAsync. The
        /// session is a plain string, not an ApiSession, so no state header is involved.
        /// </summary>
        public async Task<(string session, ToSignDocumentModel model)> StartAgreementSignatureAsync(Guid orderId, string csr, KeyMedia? keyMedia = null)
        {
            var request = new IssueCertificateRequest()
            {
                OrderId = orderId,
                Csr = csr,
                KeyMedia = keyMedia
            };

            var response = await RestClient.PostAsJsonAsync("api/certificates/agreement-request", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<StartAgreementSignatureResponse>().ConfigureAwait(false);
            return (responseModel.Session, responseModel.Model);
        }

        public async Task<Certificate> CompleteAgreementSignatureAsync(string session, byte[] signature)
        {
            // Second step: the session string from StartAgreementSignatureAsync plus the signature
            // bytes produce the certificate.
            var request = new CompleteAgreementSignatureRequest()
            {
                Session = session,
                Signature = signature
            };
            var response = await RestClient.PostAsJsonAsync("api/certificates/signed-agreement", request).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false);
            return new Certificate(responseModel);
        }

        public async Task<PaginatedSearchResponse<CertificateSummary2>> ListCertificatesAsync(PaginatedSearchParams searchParams = null, bool validOnly = false, Guid? subscriptionId = default(Guid?))
        {
            // validOnly appears as validonly=True or validonly=False. The subscription header
            // falls back to the default, as in ListOrdersAsync.
            string uri = $"api/v2/certificates?validonly={validOnly}";
            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Get).WithSubscription(subscriptionId ?? Options.DefaultSubscriptionId);
            var response = await RestClient.SendAsync(uri, searchParams, htt).ConfigureAwait(false);
            return await response.Content.ReadAsAsyncP<PaginatedSearchResponse<CertificateSummary2>>().ConfigureAwait(false);
        }

        public async Task<Certificate> GetCertificateAsync(Guid certificateId, bool fillContent = false)
        {
            // Untyped v2 read. fillContent is forwarded as a query flag.
            var uri = $"api/v2/certificates/{certificateId}?fillcontent={fillContent}";
            var response = await RestClient.GetAsync(uri).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<CertificateModel2>().ConfigureAwait(false);
            return new Certificate(responseModel);
        }

        public async Task<Certificate<TParameters>> GetCertificateAsync<TParameters>(Guid certId, bool fillContent = false)
            where TParameters : CertificateParameters
        {
            // Typed read with the segment taken from TParameters, so a PkiBrazil caller reads
            // api/certificates/pki-brazil/{certId}.
            var typedRoute = getTypedRouteSegment(typeof(TParameters));
            var uri = $"api/certificates/{typedRoute}/{certId}?fillcontent={fillContent}";
            var response = await RestClient.GetAsync(uri).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<CertificateModel2<TParameters>>().ConfigureAwait(false);
            return new Certificate<TParameters>(responseModel);
        }

        public async Task RevokeCertificateAsync(Guid certificateId)
        {
            // Revocation is a DELETE on the certificate route. No body is read.
            await RestClient.DeleteAsync($"api/certificates/{certificateId}").ConfigureAwait(false);
        }

        public Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId)
        {
            // Defaults absoluteUrl to false, which leaves the query parameter out entirely.
            return GetCertificateSignedAgreementLinkAsync(certificateId, false);
        }

        public async Task<string> GetCertificateSignedAgreementLinkAsync(Guid certificateId, bool absoluteUrl)
        {
            var uri = $"api/certificates/{certificateId}/signed-agreement-link";
            // Only true is ever written to the query; false produces no parameter.
            if (absoluteUrl)
            {
                uri += $"?absoluteUrl={absoluteUrl}";
            }
            var response = await RestClient.GetAsync(uri).ConfigureAwait(false);
            var responseModel = await response.Content.ReadAsAsyncP<string>().ConfigureAwait(false);

            // Whatever the query flag, a relative link is resolved against Options.Endpoint, so
            // the caller receives an absolute URL in both cases.
            return getAbsoluteDownloadLink(responseModel);
        }

        public async Task ApproveCertificateAsync(Guid certificateId)
        {
            // POST with no body. The reply is not read.
            await RestClient.PostAsync($"api/certificates/{certificateId}/approval", null).ConfigureAwait(false);
        }

        public async Task<IssueSession> StartIssueProcedureAsync(string secret)
        {
            // A fresh session has an empty State. SendSessionRequestAsync therefore sends no state
            // header and fills State from the reply, which is why CheckApiSession cannot run at
            // this point.
            var session = new IssueSession();

            var request = new StartIssueProcedureRequest
            {
                Secret = secret
            };

            // Version 4 is assumed and drops to 3 only when the server reports a version below
            // 3.11.0. Any exception from the version lookup is caught and leaves "4". Example:
            // "3.10.2" selects api/v3/issue-procedure, while "3.11.0" or later selects api/v4.
            string requestVersion = "4";
            try
            {
                if (await getSystemVersionAsync() < startIssueProcedureV4SystemSupportedVersion)
                {
                    requestVersion = "3";
                }
            }
            catch
            {
            }

            var response = await SendSessionRequestAsync(session, $"api/v{requestVersion}/issue-procedure", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });
            var responseModel = await response.Content.ReadAsAsyncP<StartIssueProcedureResponse4>().ConfigureAwait(false);
            // A failed start throws with the Failure value. Failure is read only on this path,
            // when Success is false.
            if (!responseModel.Success)
                throw new StartIssueProcedureException(responseModel.Failure.Value);
            // The session keeps both the raw model and the wrapped Order.
            session.OrderModel = responseModel.Order;
            session.Order = new Order(responseModel.Order);
            session.KeySize = responseModel.KeySize;
            session.KeyMediaConstraints = responseModel.KeyMediaConstraints;
            // This is the counter that StartIssueProcedureConfirmationAsync checks and decrements.
            session.ConfirmAttemptsRemaining = responseModel.ConfirmAttemptsRemaining;
            session.AgreementSignatureRequired = responseModel.AgreementSignatureRequired;
            // On the v3 route the mode is fixed to SimpleCode instead of read from the reply, so
            // those sessions always require confirmation. On v4 a null mode lets
            // checkConfirmedIssueSession accept an unconfirmed session.
            session.ConfirmationMode = (requestVersion == "3") ? IssueProcedureConfirmationModes.SimpleCode : responseModel.ConfirmationMode;
            return session;
        }

        public Task StartIssueProcedureConfirmationAsync(IssueSession session)
        {
            // No app hash and attempt number 0.
            return StartIssueProcedureConfirmationAsync(session, null, 0);
        }

        public Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString)
        {
            // Attempt number 0.
            return StartIssueProcedureConfirmationAsync(session, appHashString, 0);
        }

        public async Task StartIssueProcedureConfirmationAsync(IssueSession session, string appHashString, int smsAttemptNumber)
        {
            // Rejects sessions that are null, stateless, expired, locked, completed or already
            // confirmed.
            checkUnconfirmedIssueSession(session);

            // Example: with one attempt left the call proceeds and leaves 0, and the next call
            // throws here before sending anything.
            if (session.ConfirmAttemptsRemaining == 0)
            {
                throw new InvalidOperationException("No more confirmation attempts can be performed on this issue session. Please start a new issue session.");
            }

            var request = new StartConfirmIssueProcedureRequest
            {
                AppHashString = appHashString,
                SmsAttemptNumber = smsAttemptNumber
            };

            await SendSessionRequestAsync(session, "api/v2/issue-procedure/confirm", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });

            // Reached only when the send did not throw, so a failed request does not use up an
            // attempt.
            session.ConfirmAttemptsRemaining--;
        }

        /// <summary>
        /// Verifies the confirmation code of an issue session
        /// </summary>
        /// <returns>True if the confirmation succeeded, False if the order is locked (confirmation failed)</returns>
        public async Task<bool> CompleteIssueProcedureConfirmationAsync(IssueSession session, string code)
        {
            // Same preconditions as starting confirmation. The remaining-attempt counter is not
            // checked here.
            checkUnconfirmedIssueSession(session);

            var request = new CheckConfirmIssueProcedureRequest
            {
                ConfirmCode = code
            };
            var response = await SendSessionRequestAsync(session, "api/issue-procedure/check-confirmation", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });

            var responseModel = await response.Content.ReadAsAsyncP<CheckConfirmIssueProcedureResponse>().ConfigureAwait(false);

            // CausedLock and Success are read separately. A lock marks the session, so every later
            // checkIssueSession throws OrderLockedException.
            if (responseModel.CausedLock)
            {
                session.IsLocked = true;
            }

            if (responseModel.Success)
            {
                session.IsConfirmed = true;
            }

            // Any unsuccessful check returns false, whether or not it locked the order.
            return responseModel.Success;
        }

        /// <summary>
        /// Completes the issue procedure by returning a new certificate
        /// </summary>
        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr)
        {
            // Completes without key media.
            return completeIssueProcedureAsync(session, csr, null);
        }

        /// <summary>
        /// Completes the issue procedure by returning a new certificate.
        /// </summary>
        public Task<Certificate> CompleteIssueProcedureAsync(IssueSession session, string csr, KeyMedia keyMedia)
        {
            // Completes with the key media recorded.
            return completeIssueProcedureAsync(session, csr, keyMedia);
        }

        private async Task<Certificate> completeIssueProcedureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
        {
            // Requires a valid, unlocked, uncompleted session that is confirmed whenever a
            // confirmation mode exists.
            checkConfirmedIssueSession(session);

            // Sessions that require a signed agreement must instead go through
            // StartIssueProcedureAgreementSignatureAsync and then
            // CompleteIssueProcedureAgreementSignatureAsync.
            if (session.AgreementSignatureRequired)
            {
                throw new InvalidOperationException("This procedure requires that the certificate agreement be digitally signed");
            }

            var request = new CompleteIssueProcedureRequest
            {
                Csr = csr,
                KeyMedia = keyMedia,
            };

            var response = await SendSessionRequestAsync(session, "api/issue-procedure/complete", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });

            var responseModel = await response.Content.ReadAsAsyncP<CompleteIssueProcedureResponse>().ConfigureAwait(false);
            var certificate = new Certificate(responseModel.Certificate);
            // Set only after the certificate is built. From then on, checkIssueSession rejects the
            // session.
            session.IsCompleted = true;
            return certificate;
        }

        public async Task<ToSignDocumentModel> StartIssueProcedureAgreementSignatureAsync(IssueSession session, string csr, KeyMedia? keyMedia)
        {
            // Returns the agreement document to sign. It neither checks AgreementSignatureRequired
            // nor completes the session, so CompleteIssueProcedureAgreementSignatureAsync can
            // follow on the same session.
            checkConfirmedIssueSession(session);

            var request = new CompleteIssueProcedureRequest
            {
                Csr = csr,
                KeyMedia = keyMedia,
            };

            var response = await SendSessionRequestAsync(session, "api/issue-procedure/agreement-request", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });

            return await response.Content.ReadAsAsyncP<ToSignDocumentModel>().ConfigureAwait(false);
        }

        public async Task<Certificate> CompleteIssueProcedureAgreementSignatureAsync(IssueSession session, byte[] signature)
        {
            // Needs the same confirmed-session state as the agreement request before it.
            checkConfirmedIssueSession(session);

            var request = new CompleteIssueProcedureAgreementSignatureRequest
            {
                Signature = signature
            };

            var response = await SendSessionRequestAsync(session, "api/issue-procedure/signed-agreement", r =>
            {
                r.WithMethod(HttpMethod.Post).WithJsonContent(request);
            });

            var responseModel = await response.Content.ReadAsAsyncP<CompleteIssueProcedureResponse>().ConfigureAwait(false);
            var certificate = new Certificate(responseModel.Certificate);
            // Marks the session completed, like completeIssueProcedureAsync, so the session cannot
            // issue twice.
            session.IsCompleted = true;

            return certificate;
        }

        public async Task<HttpResponseMessage> SendSessionRequestAsync(ApiSession session, string requestUri, Action<HttpRequestMessage> configureRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Lets callers set the method and content on a new message before the main overload
            // adds the state header.
            var httpRequest = new HttpRequestMessage();
            configureRequest(httpRequest);
            return await SendSessionRequestAsync(session, requestUri, httpRequest, cancellationToken);
        }

        public async Task<HttpResponseMessage> SendSessionRequestAsync(ApiSession session, string requestUri, HttpRequestMessage httpRequest, CancellationToken cancellationToken = default(CancellationToken), ApiSession destinationSession = null)
        {
            // Only a null session is rejected here. Empty state and expiry are checked by
            // CheckApiSession in the issue checks, so StartIssueProcedureAsync can pass an empty
            // session.
            if (session == null) throw new ArgumentNullException("session");
            if (!string.IsNullOrEmpty(session.State))
            {
                // The state header is sent only when the session already has state.
                httpRequest.Headers.Add(session.StateHeaderName, session.State);
            }

            var response = await RestClient.SendAsync(requestUri, httpRequest, cancellationToken).ConfigureAwait(false);

            // destinationSession lets the returned state and expiry land on a different session
            // object. By default the sending session is updated in place.
            if (destinationSession == null)
            {
                destinationSession = session;
            }

            IEnumerable<string> headerValues;
            // The header name comes from the sending session even when writing to another session,
            // and only the first value is kept.
            if (response.Headers.TryGetValues(session.StateHeaderName, out headerValues))
            {
                destinationSession.State = headerValues.First();
            }

            if (response.Headers.TryGetValues("X-Session-Expires-In", out headerValues))
            {
                // The header is parsed as a JSON number of milliseconds. Example: 1800000 sets
                // ExpiresOn to 30 minutes from the local clock at the moment the reply arrives.
                var millisecondsToExpire = Newtonsoft.Json.JsonConvert.DeserializeObject<long>(headerValues.First());

                destinationSession.ExpiresOn = DateTimeOffset.Now.AddMilliseconds(millisecondsToExpire);
            }

            return response;
        }

        private void checkConfirmedIssueSession(IssueSession session)
        {
            checkIssueSession(session);

            // A session with no ConfirmationMode needs no confirmation and passes. One with a mode
            // needs IsConfirmed, which only CompleteIssueProcedureConfirmationAsync sets.
            if (session.ConfirmationMode.HasValue //has confirm procedure
                && !session.IsConfirmed) //that wasn't confirmed
            {
                throw new InvalidOperationException("This issue session has not been confirmed");
            }
        }

        private void checkUnconfirmedIssueSession(IssueSession session)
        {
            checkIssueSession(session);

            // Guards the confirmation steps, so a session that is already confirmed cannot be
            // confirmed again.
            if (session.IsConfirmed)
            {
                throw new InvalidOperationException("This issue session was already confirmed");
            }
        }

        private void checkIssueSession(IssueSession session)
        {
            // Checks run in a fixed order: validity and expiry, then lock, then completion. A
            // session that is both locked and completed reports the lock.
            CheckApiSession(session);

            if (session.IsLocked)
            {
                throw new OrderLockedException("The order was previously locked during this issue session", null);
            }

            if (session.IsCompleted)
            {
                throw new InvalidOperationException("This issue session has been completed");
            }
        }

        internal void CheckApiSession(ApiSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            // Requires non-empty State. An ExpiresOn in the past throws, and a null ExpiresOn is
            // never treated as expired.
            if (string.IsNullOrEmpty(session.State))
            {
                throw new ArgumentException("Invalid session");
            }

            if (session.ExpiresOn.HasValue && DateTimeOffset.Now > session.ExpiresOn.Value)
            {
                throw new InvalidOperationException("The session has expired");
            }
        }

        public async Task EnsureHealthyAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var htt = new HttpRequestMessage().WithMethod(HttpMethod.Get);
            var response = await RestClient.SendAsync("api/system/health", htt, cancellationToken).ConfigureAwait(false);
            // EnsureSuccessStatusCode throws HttpRequestException on a non-success status. No
            // subscription header or body is sent.
            response.EnsureSuccessStatusCode();
        }

        #region Typed ids

        private string getTypedRouteSegment(CertificateFormats certFormat)
        {
            string segment;
            // Looks the format up in TypedApiRoutes. A format with no entry throws
            // NotSupportedException naming the format.
            if (!TypedApiRoutes.TryGetValue(certFormat, out segment))
            {
                throw new NotSupportedException($"Certificate format not supported: {certFormat}");
            }
            return segment;
        }

        private string getTypedRouteSegment(Type parametersType)
        {
            CertificateFormats format;
            // Compares exact types, so a subclass of a listed type matches nothing and throws.
            // Example: SslCertificateParameters becomes Ssl, which becomes "ssl".
            if (parametersType == typeof(PkiBrazilCertificateParameters))
            {
                format = CertificateFormats.PkiBrazil;
            }
            else if (parametersType == typeof(SslCertificateParameters))
            {
                format = CertificateFormats.Ssl;
            }
            else if (parametersType == typeof(DaltalinCertificateParameters))
            {
                format = CertificateFormats.Daltalin;
            }
            else if (parametersType == typeof(DaltalinCACertificateParameters))
            {
                format = CertificateFormats.DaltalinCA;
            }
            else if (parametersType == typeof(CieCertificateParameters))
            {
                format = CertificateFormats.Cie;
            }
            else if (parametersType == typeof(DalvanexCertificateParameters))
            {
                format = CertificateFormats.Dalvanex;
            }
            else if (parametersType == typeof(CustomCertificateParameters))
            {
                format = CertificateFormats.Custom;
            }
            else if (parametersType == typeof(PrivateIDCertificateParameters))
            {
                format = CertificateFormats.PrivateID;
            }
            else if (parametersType == typeof(EcuadorCydetorCertificateParameters))
            {
                format = CertificateFormats.Cydetor;
            }
            else if (parametersType == typeof(IxnotoCertificateParameters))
            {
                format = CertificateFormats.Ixnoto;
            }
            else if (parametersType == typeof(PkiParaguayCertificateParameters))
            {
                format = CertificateFormats.PkiParaguay;
            }
            else if (parametersType == typeof(BRLaboralCertificateParameters))
            {
                format = CertificateFormats.BRLaboral;
            }
            else if (parametersType == typeof(PkiCaboVerdeCertificateParameters))
            {
                format = CertificateFormats.PkiCaboVerde;
            }
            else
            {
                // The message carries the full name of the unmatched type.
                throw new NotSupportedException("Certificate parameters type not supported: " + parametersType.FullName);
            }

            return getTypedRouteSegment(format);
        }

        #endregion Typed ids

        #region IRestExceptionBuilder implementation

        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
        {
            // The error body is parsed into ErrorModel. Only RequestedOrderIsLocked gets its own
            // exception type, carrying the server message; every other code becomes
            // AmpliaException with the verb and URI.
            var error = await content.ReadAsAsyncP<ErrorModel>().ConfigureAwait(false);
            if (error.Code == ErrorCodes.RequestedOrderIsLocked)
                return new OrderLockedException(error.Message, null);
            else
                return new AmpliaException(verb, uri, error);
        }

        /// <summary>
        /// Absolute links are returned unchanged. Relative ones are resolved against
        /// Options.Endpoint by standard URI rules, under which an endpoint without a trailing slash
        /// loses its last path segment.
        /// </summary>
        private string getAbsoluteDownloadLink(string downloadLink)
        {
            //try to create a absolute URI using our endpoint
            //will be used as link could be just a path like "api/certificates/{id}/signed-agreement"
            if (!Uri.IsWellFormedUriString(downloadLink, UriKind.Absolute))
                return new Uri(new Uri(Options.Endpoint), downloadLink).AbsoluteUri;
            else
                return downloadLink;
        }

        /// <summary>
        /// Only ProductVersion is read in this class, by getSystemVersionAsync.
        /// </summary>
        private class SystemInfoModel
        {
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public DateTimeOffset Timestamp { get; set; }
        }

        private async Task<Version> getSystemVersionAsync()
        {
            var response = await RestClient.GetAsync("api/system/info");
            var responseModel = await response.Content.ReadAsAsyncP<SystemInfoModel>().ConfigureAwait(false);
            var sb = new StringBuilder();
            // Keeps the leading run of digits and dots, so "3.11.2-beta" becomes 3.11.2. An empty
            // run makes the Version constructor throw, which StartIssueProcedureAsync catches. A
            // two-part "3.11" has an undefined build and compares below 3.11.0.
            foreach (var c in responseModel.ProductVersion)
            {
                if (!char.IsDigit(c) && c != '.')
                    break;
                sb.Append(c);
            }
            return new Version(sb.ToString());
        }

        #endregion IRestExceptionBuilder implementation
    }
}
