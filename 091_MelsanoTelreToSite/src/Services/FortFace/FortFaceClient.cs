/*
 * Wraps the FortFace Server HTTP API in typed methods for the SDK and back-office routes. Each
 * public method builds a route, picks its auth mode and calls one of three private helpers, which
 * all go through one core sender. The core sender attaches either a Bearer token or the configured
 * API key, serializes the body with the shared JSON settings, logs the request and response
 * through Classes.Util.GetSensitiveData, and turns transport failures, non-success status codes
 * and unreadable JSON into three separate FortFace exception types. Callers get either a
 * deserialized response or, for delete, the successful response message.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FortFace
{
    /// <summary>
    /// Holds one HttpClient per instance, built from a handler created by the factory, so the
    /// certificate and validation setup is fixed when the client is constructed.
    /// </summary>
    public class FortFaceClient
    {
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<FortFaceConfig> config;
        private readonly ILogger<FortFaceClient> logger;

        // use JSON serializer settings consistent with FortFaceServerEnumConverter and YYYY-MM-DD dates
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd",
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
            {
                // Ensure camelCase is used for JSON serialization
                NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
            },
            Converters = { new FortFaceServerEnumConverter() },
            Formatting = Formatting.None
        };

        private readonly HttpClient httpClient;

        public FortFaceClient(FortFaceHttpMessageHandlerFactory httpHandlerFactory,
            IOptions<GeneralConfig> generalConfig, IOptions<FortFaceConfig> config, ILogger<FortFaceClient> logger)
        {
            this.generalConfig = generalConfig;
            this.config = config;
            this.logger = logger;
            // The handler comes from FortFaceHttpMessageHandlerFactory.Create, which applies the
            // configured client certificate and server certificate checks to every request this
            // client sends.
            this.httpClient = new HttpClient(httpHandlerFactory.Create());
        }

        /// <summary>
        /// Sends a GET
        /// to the specifed route.
        /// </summary>
        private async Task<TResponse> apiGetAsync<TResponse>(string route, string? sessionToken = null)
        {
            return await sendApiRequestAsync<TResponse>(HttpMethod.Get, route, null, sessionToken);
        }

        /// <summary>
        /// Sends a DELETE
        /// to the specifed route with an optional body. Returns the response message.
        /// </summary>
        private async Task<HttpResponseMessage> apiDeleteAsync(string route, object? content = null, string? sessionToken = null)
        {
            // Only the response message is returned and the raw text is dropped; a non-success
            // status has already thrown, so callers only ever receive successful messages.
            return (await sendApiRequestAsync(HttpMethod.Delete, route, content, sessionToken)).Item1;
        }

        /// <summary>
        /// Sends a POST
        /// to the specifed route with an optional body.
        /// </summary>
        private async Task<TResponse> apiPostAsync<TResponse>(string route, object? content = null, string? sessionToken = null)
        {
            return await sendApiRequestAsync<TResponse>(HttpMethod.Post, route, content, sessionToken);
        }

        /// <summary>
        /// Sends a request to the FortFace Server API.
        /// If the response indicates an error, throws a FortFaceHttpException.
        /// </summary>
        private async Task<(HttpResponseMessage responseMessage, string rawResponseContent)> sendApiRequestAsync(HttpRequestMessage request,
            object? content = null, string? sessionToken = null)
        {
            // Runs before any header, serialization or network work, so whatever it does with the
            // current configuration happens before anything is sent.
            config.Value.CheckEnabled();

            // A session token takes precedence over the API key, and the two are never sent
            // together; if the token is null or empty, the request falls back to the x-api-key
            // header, and to no auth at all when ApiKey is also empty.
            if (!string.IsNullOrEmpty(sessionToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sessionToken);
            }
            else if (!string.IsNullOrEmpty(config.Value.ApiKey))
            {
                request.Headers.Add("x-api-key", config.Value.ApiKey);
            }

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (content == null)
            {
                logger.LogDebug("Sending {RequestMethod} request to {RequestUri} without body",
                    request.Method, request.RequestUri);
            }
            else
            {
                // Uses the shared static settings, so properties with null values are left out of
                // the body and camelCase names apply.
                var requestBody = JsonConvert.SerializeObject(content, serializerSettings);

                request.Content = new StringContent(requestBody, FortFaceConstants.ApiEncoding, "application/json");

                // The body is logged only after passing through Classes.Util.GetSensitiveData with
                // generalConfig; the response logging and the exception details below are handled
                // the same way.
                logger.LogDebug("Sending {RequestMethod} request to {RequestUri} with body:\n{RequestBody}",
                    request.Method, request.RequestUri, Classes.Util.GetSensitiveData(requestBody, generalConfig));
            }

            HttpResponseMessage responseMessage;
            string rawResponseContent;
            // Any exception from sending or from reading the body becomes
            // FortFaceUnreachableException, which keeps the method and URI; HTTP error statuses do
            // not land here because SendAsync returns them as normal responses.
            try
            {
                responseMessage = await httpClient.SendAsync(request);
                rawResponseContent = await responseMessage.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw new FortFaceUnreachableException(request.Method, request.RequestUri, ex);
            }

            logger.LogDebug("Server responded {RequestMethod} request to {RequestUri} with status code {ResponseStatusCode} and raw response:\n{ResponseBody}",
                request.Method, request.RequestUri, responseMessage.StatusCode,
                Classes.Util.GetSensitiveData(rawResponseContent, generalConfig));

            // The status is checked only after the body has been read and logged, so the exception
            // can carry the server's error text.
            if (!responseMessage.IsSuccessStatusCode)
            {
                throw new FortFaceHttpException(request.Method, request.RequestUri, responseMessage.StatusCode,
                    Classes.Util.GetSensitiveData(rawResponseContent, generalConfig));
            }

            return (responseMessage, rawResponseContent);
        }

        /// <summary>
        /// Sends a request to the FortFace Server API. Returns
        /// a tuple containing the response message and the raw response.
        /// </summary>
        private async Task<(HttpResponseMessage responseMessage, string rawResponseContent)> sendApiRequestAsync(HttpMethod method,
            string route, object? content = null, string? sessionToken = null)
        {
            // Used by the delete path, which needs the response message but no deserialization.
            return await sendApiRequestAsync(buildRequest(method, route), content, sessionToken);
        }

        /// <summary>
        /// Sends a request to the FortFace Server API and expects the response to be JSON. Returns
        /// the deserialized object.
        /// </summary>
        private async Task<TResponse> sendApiRequestAsync<TResponse>(HttpMethod method,
            string route, object? content = null, string? sessionToken = null)
        {
            // The request is built here rather than through the route overload so that its method
            // and URI are still at hand for the deserialization exception below.
            var request = buildRequest(method, route);

            var (responseMessage, rawResponseContent) = await sendApiRequestAsync(request, content, sessionToken);

            try
            {
                // Deserializes with the same settings used for request bodies, so kebab-case enums
                // and yyyy-MM-dd dates are read back the same way they are written.
                return JsonConvert.DeserializeObject<TResponse>(rawResponseContent, serializerSettings)!;
            }
            catch (Exception ex)
            {
                // Only reached on a successful status whose body could not be parsed into
                // TResponse; the status code and the body are kept for diagnosis.
                throw new FortFaceDeserializationException(request.Method, request.RequestUri, responseMessage.StatusCode,
                    Classes.Util.GetSensitiveData(rawResponseContent, generalConfig), ex);
            }
        }

        public async Task<FortFaceServerHandshakeResponse> SdkHandshakeAsync(FortFaceServerHandshakeRequest request)
        {
            // Handshakes pass no session token, so they authenticate with the configured API key.
            return await apiPostAsync<FortFaceServerHandshakeResponse>(getSdkRoute("handshake"), request);
        }

        public async Task<FortFaceServerHandshakeResponse> BackofficeHandshakeAsync(FortFaceServerBackofficeHandshakeRequest request)
        {
            return await apiPostAsync<FortFaceServerHandshakeResponse>(getBackOfficeRoute("handshake"), request);
        }

        public async Task<FortFaceServerSdkLivenessResponse> SdkLivenessAsync(string handshakeToken, FortFaceServerSdkLivenessRequest request)
        {
            // The handshake token is sent as the Bearer token, which replaces the API key for this
            // call.
            return await apiPostAsync<FortFaceServerSdkLivenessResponse>(getSdkRoute("liveness"), request, handshakeToken);
        }

        public async Task<FortFaceServerBackofficeEnrollResponse> BackofficeEnrollAsync(string handshakeToken, FortFaceServerBackofficeEnrollRequest request)
        {
            return await apiPostAsync<FortFaceServerBackofficeEnrollResponse>(getBackOfficeRoute("enroll"), request, handshakeToken);
        }

        public async Task<FortFaceServerBackofficeCaptureResponse> BackofficeCaptureAsync(string handshakeToken, FortFaceServerBackofficeCaptureRequest request)
        {
            return await apiPostAsync<FortFaceServerBackofficeCaptureResponse>(getBackOfficeRoute("capture"), request, handshakeToken);
        }

        public async Task<HttpResponseMessage> BackofficeDeleteEnrollAsync(string handshakeToken, FortFaceServerBackofficeEnrollDeleteRequest request)
        {
            // The delete request also carries a JSON body, sent to the same route that enrollment
            // posts to.
            return await apiDeleteAsync(getBackOfficeRoute("enroll"), request, handshakeToken);
        }

        public async Task<FortFaceServerBackofficeDocumentResponse> BackofficeDocumentAsync(string handshakeToken, FortFaceServerBackofficeDocumentRequest request)
        {
            return await apiPostAsync<FortFaceServerBackofficeDocumentResponse>(getBackOfficeRoute("document"), request, handshakeToken);
        }

        private HttpRequestMessage buildRequest(HttpMethod method, string route)
        {
            // Slashes are trimmed on both sides and exactly one is added between them, so a
            // ServerUrl ending in "/" joined with "/sdk/v1/handshake" yields a single slash at the
            // join.
            return new HttpRequestMessage(method, config.Value.ServerUrl.Trim('/') + "/" + route.Trim('/'));
        }

        private static string getBackOfficeRoute(string endpoint)
        {
            // For example, "enroll" becomes "/backoffice/v1/enroll"; buildRequest later trims the
            // leading slash.
            return "/backoffice/v1/" + endpoint.Trim('/');
        }

        private static string getSdkRoute(string endpoint)
        {
            // Same shape as the back-office route, e.g. "liveness" becomes "/sdk/v1/liveness".
            return "/sdk/v1/" + endpoint.Trim('/');
        }
    }
}
