using Melsano.BStamper.Api;
using Melsano.BStamper.Api.Transactions;
using Melsano.RestClient;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.BStamper;
using Melsano.TelreTo.Site.Classes;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.BStamper {
    /// <summary>
    /// An exception arising from a B-Stamper operation.
    /// </summary>
    public class BStamperException : RestClient.RestException {

        /// <summary>
        /// The error code, as reported by the B-Stamper service.
        /// </summary>
        public string ErrorCodeStr { get; private set; }
        /// <summary>
        /// The error code converted to its corresponding <c>ErrorCodes</c> enumeration value.
        /// </summary>
        public ErrorCodes ErrorCode { get; private set; }

        /// <summary>
        /// The error message, if any, as reported by the B-Stamper service.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Creates a BStamperException object to represent an error reported by a B-Stamper
        /// service.
        /// </summary>
        /// <param name="errorCodeStr">The error code, as reported by the B-Stamper service.</param>
        /// <param name="errorMessage">The error message, if any, as reported by the B-Stamper service.</param>
        /// <param name="verb">The HTTP verb of the failed operation.</param>
        /// <param name="uri">The URI of the failed operation.</param>
        public BStamperException(string errorCodeStr, string errorMessage, HttpMethod verb, Uri uri) : base(formatExceptionMessage(errorCodeStr, errorMessage), verb, uri) {
            // The raw code is kept even when it does not parse into ErrorCodes.
            this.ErrorCodeStr = errorCodeStr;
            this.ErrorMessage = errorMessage;

            // convert the "code" to the corresponding enum value
            if (Enum.TryParse<ErrorCodes>(errorCodeStr, out ErrorCodes errorCode)) {
                this.ErrorCode = errorCode;
            } else {
                // An unknown code falls back to the enum default, so check ErrorCodeStr to tell
                // real values apart.
                this.ErrorCode = default(ErrorCodes);
            }
        }

        private static string formatExceptionMessage(string errorCodeStr, string errorMessage) {
            // The message part is dropped when blank, e.g. "B-Stamper error X".
            if (String.IsNullOrWhiteSpace(errorMessage)) {
                return $"B-Stamper error {errorCodeStr}";
            } else {
                return $"B-Stamper error {errorCodeStr}: {errorMessage}";
            }
        }
    }

    /// <summary>
    /// Client for accessing a B-Stamper REST service.
    /// </summary>
    public class BStamperClient : IRestExceptionBuilder {
        /// <summary>
        /// Applied only by GetRestClientWithTimeout; GetRestClient uses the client default.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);

        private readonly string apiKey;

        public Uri EndpointUri { get; private set; }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private ApplicationDbContext dbContext { get; set; }

        /// <summary>
        /// Uri construction throws if the configured BStamperUri is null or malformed.
        /// </summary>
        public BStamperClient(ApplicationDbContext dbContext) : this(new Uri(dbContext.Settings.BStamperUri), dbContext.Settings.BStamperApiKey) {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Creates a BStamperClient object to invoke operations in a B-Stamper REST service.
        /// </summary>
        /// <param name="endpointUri">The B-Stamper service endpoint.</param>
        /// <param name="apiKey">The B-Stamper service API key.</param>
        private BStamperClient(Uri endpointUri, string apiKey) {
            this.EndpointUri = endpointUri;
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Gets a REST client to the B-Stamper service, with a timeout.
        /// </summary>
        internal HttpRestClient GetRestClientWithTimeout() {
            var client = new HttpRestClient(EndpointUri, this, apiKey, DefaultTimeout);
            return client;
        }

        internal HttpRestClient GetRestClient() {
            var client = new HttpRestClient(EndpointUri, this, apiKey);
            return client;
        }

        /// <summary>
        /// ConfigureAwait(false) keeps the continuation off the request context.
        /// </summary>
        public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content) {
            ErrorModel errorModel = await content.ReadAsAsyncP<ErrorModel>().ConfigureAwait(false);
            return buildException(verb, uri, errorModel);
        }

        private Exception buildException(HttpMethod verb, Uri uri, ErrorModel errorModel) {
            // Throws instead of returning, so the caller gets the BStamperException straight from
            // this call.
            throw new BStamperException(errorModel.CodeStr, errorModel.Message, verb, uri);
        }

        /// <summary>
        /// Posts a signature event in the B-Stamper service for later TimeStamping.
        /// </summary>
        /// <param name="data">The signature.</param>
        public async Task PostSignatureAsync(SignatureStampInput data) {
            await this.PostSignaturesAsync(new List<SignatureStampInput> { data });
        }

        /// <summary>
        /// Posts signature events in the B-Stamper service for later TimeStamping.
        /// </summary>
        /// <param name="data">The signatures.</param>
        public async Task PostSignaturesAsync(IEnumerable<SignatureStampInput> data) {
            // Every failure is logged and swallowed, so posting signatures never fails the
            // caller's operation.
            try {

                // When the service is not configured as Api, nothing is sent and the call succeeds
                // silently.
                if (dbContext.Settings.BStamperConfiguration == BStamperService.Api) {
                    var client = GetRestClient();

                    await client.PostAsJsonAsync("api/signatures/multi", data);
                }
            }
            catch (RestUnreachableException ex) {
                logger.Warn(ex, "B-Stamper Timeout - PostSignatureAsync");
            }
            catch (Exception ex) {
                logger.Error(ex, "B-Stamper - PostSignatureAsync");
            }
        }

        /// <summary>
        /// Gets signature events from the B-Stamper service.
        /// </summary>
        /// <param name="sigs">The digests identifying the signatures.</param>
        public async Task<IEnumerable<SignatureStampInfo>> GetSignaturesAsync(IEnumerable<HashModel> sigs) {
            // Returns null both when the service is not set to Api and when the call fails;
            // callers must handle null.
            try {

                if (dbContext.Settings.BStamperConfiguration == BStamperService.Api) {
                    // The short timeout bounds how long a caller waits for this lookup.
                    var client = GetRestClientWithTimeout();

                    var response = await client.PostAsJsonAsync("api/signatures/multi/artifacts", sigs);
                    var sigInfos = await response.Content.ReadAsAsync<IEnumerable<SignatureStampInfo>>();

                    return sigInfos;
                }
            } catch (RestUnreachableException ex) {
                logger.Warn(ex, "B-Stamper Timeout - GetSignatureAsync");
            } catch (Exception ex) {
                logger.Error(ex, "B-Stamper - GetSignatureAsync");
            }

            return null;
        }
    }
}
