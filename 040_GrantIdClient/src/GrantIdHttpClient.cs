/*
 * Sends each identity service request on a fresh HttpClient. It resolves the path against the
 * subscription's service URI, attaches the client access token and Accept-Language, and sends an
 * optional body as JSON. It then returns the response text or throws the GrantIdApiException built
 * by ToException. The generic SendAsync adds JSON deserialization on top of the string overload.
 * RequestTokenAsync posts form fields plus the application credentials to the authorization
 * server's token endpoint. Query builds the query strings that callers append to paths.
 */
using Grant.Id.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// JSON calls to the identity service API with the subscription's client access token; an error
    /// answer becomes a GrantIdApiException with the server's code and description.
    /// </summary>
    internal class GrantIdHttpClient
    {
        private readonly IGrantIdSubscription subscription;

        public GrantIdHttpClient(IGrantIdSubscription subscription)
        {
            this.subscription = subscription;
        }

        public async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            // An empty body gives default(T), which is null for reference types, instead of a
            // deserialization attempt.
            var content = await SendAsync(method, path, body);
            return string.IsNullOrEmpty(content) ? default : JsonConvert.DeserializeObject<T>(content);
        }

        public async Task<string> SendAsync(HttpMethod method, string path, object body = null)
        {
            using var client = new HttpClient();
            // Standard Uri resolution: a base ending in "/id/" keeps "id" in the result, while a
            // base ending in "/id" replaces it with the path.
            using var request = new HttpRequestMessage(method, new Uri(subscription.IdentityServiceUri, path));
            // A null token sends the request without an Authorization header rather than failing
            // here.
            var token = await subscription.GetClientAccessTokenAsync();
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            if (subscription.Culture != null && !string.IsNullOrEmpty(subscription.Culture.Name))
            {
                request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(subscription.Culture.Name));
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            using var response = await client.SendAsync(request);
            // The body is read before the status check so that an error answer's text can feed
            // ToException.
            var content = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw ToException(content, response.ReasonPhrase);
            }
            return content;
        }

        /// <summary>
        /// Reads {"code": ..., "description": ...}; anything else is ErrorCode.Unknown.
        /// </summary>
        internal static GrantIdApiException ToException(string content, string reason)
        {
            try
            {
                // JObject.Parse throws a JsonException subclass for empty text, non-JSON text or a
                // non-object, which lands in the catch below.
                var json = JObject.Parse(content);
                // Field names match in any case. A missing "code" gives ErrorCode.Unknown.
                var code = json.GetValue("code", StringComparison.OrdinalIgnoreCase)?.ToObject<ErrorCode>() ?? ErrorCode.Unknown;
                // Without a "description" field, the HTTP reason phrase becomes the description.
                return new GrantIdApiException(code, (string)json.GetValue("description", StringComparison.OrdinalIgnoreCase) ?? reason);
            }
            catch (JsonException)
            {
                // A non-JSON error body becomes the description as raw text, or the reason phrase
                // when the body is empty.
                return new GrantIdApiException(ErrorCode.Unknown, string.IsNullOrEmpty(content) ? reason : content);
            }
        }

        /// <summary>
        /// Posts a token request (form fields plus the application's credentials) to the
        /// authorization server's connect/token.
        /// </summary>
        public static async Task<HttpResponseMessage> RequestTokenAsync(IGrantIdSubscription subscription, IDictionary<string, string> fields)
        {
            // The fields are copied, so the caller's dictionary is untouched. The credential keys
            // set here overwrite any the caller supplied.
            var form = new Dictionary<string, string>(fields)
            {
                ["client_id"] = subscription.ResourceOwnerPasswordCredentials?.ClientId,
                ["client_secret"] = subscription.ResourceOwnerPasswordCredentials?.ClientSecret
            };
            using var client = new HttpClient();
            // The response is returned undisposed and unchecked: the caller owns it and must test
            // its status, since no exception is raised for a failure.
            return await client.PostAsync(new Uri(subscription.AuthServerUri, "connect/token"), new FormUrlEncodedContent(form));
        }

        public static string Query(params (string Name, object Value)[] values)
        {
            var sb = new StringBuilder();
            foreach (var (name, value) in values)
            {
                // Null values produce no parameter at all.
                if (value == null)
                {
                    continue;
                }
                // Strings are enumerable too, so they are excluded to keep them from being split
                // into characters.
                if (value is System.Collections.IEnumerable list && !(value is string))
                {
                    foreach (var item in list)
                    {
                        // '?' starts the string and '&' separates later pairs, e.g. ("ids", [a,
                        // b]) then ("x", 1) gives "?ids=a&ids=b&x=1". Values use invariant culture
                        // and are escaped; names are written as given.
                        sb.Append(sb.Length == 0 ? '?' : '&').Append(name).Append('=').Append(Uri.EscapeDataString(Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture)));
                    }
                    continue;
                }
                sb.Append(sb.Length == 0 ? '?' : '&').Append(name).Append('=').Append(Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            // No usable values yields an empty string, leaving the caller's path unchanged.
            return sb.ToString();
        }
    }
}
