/*
 * Typed HTTP client for the Datavalid and CNPJ endpoints. Each public call names a route and a
 * result type and funnels into sendRequestAsync. That method builds headers from
 * SerproRequestOptions, creates the request with a bearer token from the shared authenticator,
 * sends it, and checks and decodes the response through SerproUtil. When signing was requested, it
 * also attaches the raw body and stamp header. Datavalid routes post snake_case JSON; the CNPJ
 * query uses camelCase and always requests a signature. Bodies are logged only when
 * EnableSensitiveDataLogging is set.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using SerproPFBasicaResult = Melsano.SerproClient.Api.PFBasicaV4.PFBasicaResult;
using SerproPFFacialResult = Melsano.SerproClient.Api.PFFacialV4.PFFacialResult;
using SerproPFFacialQRCodeResult = Melsano.SerproClient.Api.PFFacialQRCodeV4.PFFacialQRCodeResult;
using SerproPFBasicaV4Input = Melsano.SerproClient.Api.PFBasicaV4.PFBasicaV4Input;
using SerproPFFacialV4Input = Melsano.SerproClient.Api.PFFacialV4.PFFacialV4Input;
using SerproPFFacialQRCodeV4Input = Melsano.SerproClient.Api.PfFacialQRCodeV4.PFFacialQRCodeV4Input;
using Melsano.SerproClient.Api;
using SignatureInfo = Melsano.SerproClient.Api.SignatureInfo;
using Melsano.SerproClient.Api.CnpjEnterpriseV2;

namespace Melsano.SerproClient
{
    public class SerproService : ISerproService
    {
        /// <summary>
        /// Supplied by AddHttpClient, so its lifetime is managed by the HttpClient factory rather
        /// than by this class.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly IOptions<SerproOptions> options;
        private readonly ISerproAuthenticator serproAuthenticator;
        private readonly ILogger<SerproService> logger;

        public SerproService(HttpClient httpClient, IOptions<SerproOptions> options, ISerproAuthenticator serproAuthenticator, ILogger<SerproService> logger)
        {
            this.httpClient = httpClient;
            this.options = options;
            this.serproAuthenticator = serproAuthenticator;
            this.logger = logger;
        }

        /// <summary>
        /// Asks the authenticator on every call, which returns the cached token or renews it, and
        /// prefixes the Bearer scheme; nothing is cached here.
        /// </summary>
        public async Task<string> GetAuthenticationTokenAsync()
        {
            return $"Bearer {await serproAuthenticator.GetTokenAsync()}";
        }

        /// <summary>
        /// Uses the snake_case default of sendRequestAsync. options may be null, which gives no
        /// extra headers and no signature.
        /// </summary>
        public Task<SerproResponse<SerproPFFacialResult>> ValidatePfFacialV4Async(SerproPFFacialV4Input request, SerproRequestOptions options = null)
        {
            return sendRequestAsync<SerproPFFacialResult>(HttpMethod.Post, "datavalid/v4/pf-facial", request, requestOptions: options);
        }

        public Task<SerproResponse<SerproPFFacialQRCodeResult>> ValidatePfFacialQRCodeV4Async(SerproPFFacialQRCodeV4Input request, SerproRequestOptions options = null)
        {
            return sendRequestAsync<SerproPFFacialQRCodeResult>(HttpMethod.Post, "datavalid/v4/pf-facial-qrcode", request, requestOptions: options);
        }

        public Task<SerproResponse<SerproPFBasicaResult>> ValidatePfBasicaV4Async(SerproPFBasicaV4Input request, SerproRequestOptions options = null)
        {
            return sendRequestAsync<SerproPFBasicaResult>(HttpMethod.Post, "datavalid/v4/pf-basica", request, requestOptions: options);
        }

        /// <summary>
        /// Forces EnableSignature, so the result always carries the raw body and the stamp. No tag
        /// or trace id can be passed.
        /// </summary>
        public async Task<SerproResponse<CnpjEnterpriseV2Result>> QueryCnpjEnterpriseV2Async(string cnpj)
        {
            var options = new SerproRequestOptions()
            {
                EnableSignature = true
            };

            // A GET with a null body, so no content is set. cnpj is interpolated directly into the
            // route path.
            return await sendRequestAsync<CnpjEnterpriseV2Result>(HttpMethod.Get, $"consulta-cnpj-df/empresa/{cnpj}", null, SerializerSettingTypes.Camel, options);
        }

        /// <summary>
        /// Decodes a stored raw response, such as SignatureInfo.RawResponse, with the same
        /// camelCase settings the query uses. Unlike the live path, it does no status check and no
        /// FormatException wrapping.
        /// </summary>
        public CnpjEnterpriseV2Result DecodeCnpjEnterpriseV2Result(string rawResponse)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CnpjEnterpriseV2Result>(rawResponse, SerproUtil.CamelSerializerSettings);
        }

        #region Internal methods

        /// <summary>
        /// Order matters: headers and the token-bearing request are built first, then the request
        /// is sent. The body is captured as text before decoding so that it is still available for
        /// logging and signing after CheckAndDecodeResponseAsync reads it.
        /// </summary>
        private async Task<SerproResponse<TResult>> sendRequestAsync<TResult>(
            HttpMethod method, string route, object request = null, SerializerSettingTypes serializerSettingTypes = SerializerSettingTypes.Snake, SerproRequestOptions requestOptions = null)
        {
            var config = options.Value;
            var headers = buildHeaders(requestOptions);
            var httpRequest = await createHttpRequestAsync(method, route, serializerSettingTypes, request, headers);

            if (config.EnableSensitiveDataLogging)
            {
                // The body is read only when a request object was given; for GET calls Content is
                // null and an empty string is logged instead.
                var requestString = request != null ? await httpRequest.Content.ReadAsStringAsync() : string.Empty;
                logger.LogDebug($"Serpro request sent to '{route}': {requestString}");
            }
            var response = await httpClient.SendAsync(httpRequest);
            // GetRawContentAsync gives "(null)" for missing content. This text is taken before the
            // status is checked, so error bodies get logged too.
            var responseString = await SerproUtil.GetRawContentAsync(response.Content);
            if (config.EnableSensitiveDataLogging)
                logger.LogDebug($"Serpro response from '{route}': {responseString}");

            // CheckAndDecodeResponseAsync throws SerproException on a non-success status. A failed
            // call therefore returns no SerproResponse and captures no signature.
            var responseResult = new SerproResponse<TResult>()
            {
                Result = await SerproUtil.CheckAndDecodeResponseAsync<TResult>(response, serializerSettingTypes)
            };

            if (requestOptions?.EnableSignature == true)
            {
                // The TryGetValues result is ignored. Without a stamp header, stamps is null and
                // Stamp becomes null, but RawResponse is still set, so IsSigned is true even
                // without a stamp.
                response.Headers.TryGetValues("stamp", out var stamps);
                responseResult.Signature = new SignatureInfo()
                {
                    RawResponse = responseString,
                    Stamp = stamps?.FirstOrDefault()
                };
            }

            return responseResult;
        }

        private async Task<HttpRequestMessage> createHttpRequestAsync(
            HttpMethod method, string route,
            SerializerSettingTypes serializerSettingType,
            object content = null,
            List<(string, string)> customHeaders = null)
        {
            // The route is resolved relative to Endpoint. With a bare host it lands at the root; a
            // base path lacking a trailing slash would lose its last segment.
            var uri = new Uri(this.options.Value.GetEndpointUri(), route);
            var request = new HttpRequestMessage(method, uri);
            // HttpRequestHeader.Authorization.ToString() yields "Authorization". A token is
            // fetched for every request and renewed only near expiry.
            request.Headers.Add(HttpRequestHeader.Authorization.ToString(), await GetAuthenticationTokenAsync());

            // Custom headers come after Authorization; an empty list adds nothing.
            if (customHeaders != null)
            {
                foreach ((string key, string value) in customHeaders)
                {
                    request.Headers.Add(key, value);
                }
            }

            if (content != null)
            {
                // Uses the chosen settings: nulls are dropped except Include-marked fields, dates
                // are written as yyyy-MM-dd, and output is indented.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(content, SerproUtil.GetSerializerSettingFromType(serializerSettingType));
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            return request;
        }

        /// <summary>
        /// Builds optional headers in a fixed order, and null options give an empty list.
        /// Whitespace-only tags or trace ids are skipped. Example: tag "a", no trace id and
        /// signature on give [(x-request-tag, a), (x-signature, 1)].
        /// </summary>
        private List<(string, string)> buildHeaders(SerproRequestOptions requestOptions)
        {
            var headers = new List<(string, string)>();

            if (requestOptions == null)
            {
                return headers;
            }

            if (!string.IsNullOrWhiteSpace(requestOptions.RequestTag))
            {
                headers.Add(("x-request-tag", requestOptions.RequestTag));
            }

            if (!string.IsNullOrWhiteSpace(requestOptions.RequestTraceId))
            {
                headers.Add(("x-request-trace-id", requestOptions.RequestTraceId));
            }

            // The same flag makes sendRequestAsync read the stamp header, so the request header
            // and the capture of the stamp stay in step.
            if (requestOptions.EnableSignature == true)
            {
                headers.Add(("x-signature", "1"));
            }

            return headers;
        }

        #endregion
    }
}
