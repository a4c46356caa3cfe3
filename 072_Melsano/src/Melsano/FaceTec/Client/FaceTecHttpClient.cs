/*
 * Builds, sends and decodes JSON calls to the FaceTec HTTP API. CreateApiRequest resolves a route
 * against the lazily read endpoint and the optional path prefix, adds the device key, the API key
 * and the per-caller headers, and serialises the body. SendAsync wraps transport failures in
 * FaceTecApiUnreachableException, and deserializeResponseAsync checks the status and parses the
 * body with the same settings used for requests. ApiGetAsync and ApiPostAsync chain these three
 * steps, so transport, status and parsing failures reach the caller as FaceTecApiException or its
 * subclass, while TaskCanceledException passes through unchanged.
 */
using Melsano.FaceTec.Api;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// SendAsync on its own returns the raw response without checking its status, so callers that
    /// use it directly must check success themselves.
    /// </summary>
    public interface IFaceTecHttpClient
    {
        HttpRequestMessage CreateApiRequest(HttpMethod method, string route, FaceTecApiHeaders? headers = null, object? content = null);
        Task<ReturnType> ApiGetAsync<ReturnType>(string route, FaceTecApiHeaders? headers = null, CancellationToken cancellationToken = default);
        Task<ReturnType> ApiPostAsync<ReturnType>(string route, FaceTecApiHeaders? headers = null, object? content = null, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Http client for communication with FaceTec magic endpoints <see href="https://dev.facetec.com/#core-endpoints"/>
    /// </summary>
    public class FaceTecHttpClient : IFaceTecHttpClient
    {
        private readonly HttpClient httpClient;
        private readonly ILogger<FaceTecHttpClient> logger;
        /// <summary>
        /// The endpoint is read only when the first request is built. With the factory's lambda, a
        /// disabled or unconfigured options object therefore throws InvalidOperationException at
        /// call time, not when the client is constructed.
        /// </summary>
        private readonly Lazy<string> endpoint;
        /// <summary>
        /// These three are optional. A null or empty value leaves out the matching Authorization
        /// header, path prefix or device-key header.
        /// </summary>
        private readonly string? apiKey;
        private readonly string? pathPrefix;
        private readonly string? deviceKeyIdentifierHeader;

        public FaceTecHttpClient(
            HttpClient httpClient,
            ILogger<FaceTecHttpClient> logger,
            Lazy<string> endpoint,
            string? apiKey = null,
            string? pathPrefix = null,
            string? deviceKeyIdentifierHeader = null)
        {
            this.httpClient = httpClient;
            this.logger = logger;
            this.endpoint = endpoint;
            this.apiKey = apiKey;
            this.pathPrefix = pathPrefix;
            this.deviceKeyIdentifierHeader = deviceKeyIdentifierHeader;
        }

        private Uri getFullApiRoute(string apiRoute)
        {
            return new Uri(new Uri(endpoint.Value.TrimEnd('/') + "/"), !String.IsNullOrEmpty(pathPrefix) ? (pathPrefix + "/" + apiRoute) : apiRoute);
        }

        /// <summary>
        /// This one static instance is shared by outgoing serialisation and response parsing. It
        /// writes camelCase names, omits null properties and formats dates as yyyy-MM-dd, which
        /// drops any time part.
        /// </summary>
        private static JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            DateFormatString = "yyyy-MM-dd",
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new DefaultContractResolver()
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            Formatting = Formatting.None
        };

        public string Serialize(object toSerialize)
        {
            return JsonConvert.SerializeObject(toSerialize, serializerSettings);
        }

        public HttpRequestMessage CreateApiRequest(HttpMethod method, string route, FaceTecApiHeaders? headers = null, object? content = null)
        {
            var request = new HttpRequestMessage(method, getFullApiRoute(route));

            // magic device key
            if (!String.IsNullOrEmpty(deviceKeyIdentifierHeader))
                request.Headers.Add(FaceTecClientConstants.DeviceKeyHeader, deviceKeyIdentifierHeader);

            // magic api key
            if (!String.IsNullOrEmpty(apiKey))
                request.Headers.Authorization = new AuthenticationHeaderValue("ApiKey", apiKey);

            // magic api headers
            if (headers != null)
            {
                if (!String.IsNullOrEmpty(headers.ClientUserAgent))
                    request.Headers.Add(FaceTecClientConstants.ClientUserAgentHeader, headers.ClientUserAgent);

                if (!String.IsNullOrEmpty(headers.ClientIpAddress))
                    request.Headers.Add(FaceTecClientConstants.ClientIpAddressHeader, headers.ClientIpAddress);

                if (!String.IsNullOrEmpty(headers.FaceTecUserAgent))
                    request.Headers.Add(FaceTecClientConstants.FaceTecUserAgentHeader, headers.FaceTecUserAgent);

                if (!String.IsNullOrEmpty(headers.SessionState))
                    request.Headers.Add(FaceTecClientConstants.SessionStateHeader, headers.SessionState);
            }

            // always accept json
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (content != null)
            {
                // A string is sent unchanged as ready-made JSON. Any other object goes through
                // Serialize.
                string json = content is String s ? s : Serialize(content);

                // wrap json content in StringContent
                request.Content = new StringContent(json, FaceTecClientConstants.ResponseEncoding, "application/json");
            }
            return request;
        }

        private async Task<ReturnType> deserializeResponseAsync<ReturnType>(HttpResponseMessage message)
        {
            try
            {
                // The status is checked before the body is read, so error bodies are neither
                // logged nor parsed. The status code travels on the thrown exception.
                message.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                throw new FaceTecApiException("FaceTec Api response status code does not indicate success", ex, message.StatusCode);
            }

            string json;

            try
            {
                json = await message.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                throw new FaceTecApiException("Error occorred while reading response content", ex);
            }

            // The whole response body is logged at debug level before parsing.
            logger.LogDebug("Received FaceTec response {FaceTecResponse}", json);

            try
            {
                // A literal null body yields the default value of ReturnType instead of throwing.
                return JsonConvert.DeserializeObject<ReturnType>(json, serializerSettings);
            }
            catch (Exception ex)
            {
                // The raw body is put into the exception message to help diagnose a type mismatch.
                throw new FaceTecApiException("Error deserializing FaceTec response: " + json, ex);
            }
        }

        public async Task<ReturnType> ApiGetAsync<ReturnType>(string route, FaceTecApiHeaders? headers = null, CancellationToken cancellationToken = default)
        {
            var request = CreateApiRequest(HttpMethod.Get, route, headers);
            var response = await SendAsync(request, cancellationToken);
            return await deserializeResponseAsync<ReturnType>(response);
        }

        public async Task<ReturnType> ApiPostAsync<ReturnType>(string route, FaceTecApiHeaders? headers = null, object? content = null, CancellationToken cancellationToken = default)
        {
            var request = CreateApiRequest(HttpMethod.Post, route, headers, content);
            var response = await SendAsync(request, cancellationToken);
            return await deserializeResponseAsync<ReturnType>(response);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
        {
            try
            {
                return await httpClient.SendAsync(request, cancellationToken);
            }
            catch (Exception ex) when (ex is not TaskCanceledException)
            {
                throw new FaceTecApiUnreachableException(ex);
            }
        }
    }
}
