/*
 * Serializes webhook payloads to JSON and builds the outgoing POST request. Authentication is
 * added according to the configured scheme. The shared serializer settings write enums as their
 * names and keep property names exactly as declared in the types.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Melsano.Amplia.Site.Services
{
    public static class WebhookUtils
    {
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter>
            {
                new StringEnumConverter()
            },
            ContractResolver = new DefaultContractResolver
            {
            },
        };

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, JsonSerializerSettings);
        }

        /// <summary>
        /// Produces a POST to webhookSettings.Url with a UTF-8 JSON body. When the secret is null
        /// or empty, no authentication header is added. The secret is placed in the header
        /// verbatim, with no encoding. An auth type not listed in the switch also adds nothing. The
        /// caller owns the returned request and must dispose it.
        /// </summary>
        public static HttpRequestMessage BuildRequest(object body, WebhookSettings webhookSettings, IDataProtectionProvider dataProtectionProvider)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, webhookSettings.Url);

            var secret = webhookSettings.Secret;
            if(!string.IsNullOrEmpty(secret))
            {
                switch(webhookSettings.AuthType)
                {
                    case WebhookAuthenticationTypes.Basic: request.Headers.Authorization = new AuthenticationHeaderValue("Basic", secret); break;
                    case WebhookAuthenticationTypes.Bearer: request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", secret); break;
                    case WebhookAuthenticationTypes.ApiKey: request.Headers.Add("X-Api-Key", secret); break;
                    // Custom puts the whole secret in the Authorization header as its raw value.
                    // The secret must therefore already contain the scheme if the receiver expects
                    // one.
                    case WebhookAuthenticationTypes.Custom: request.Headers.Add("Authorization", secret); break;
                }
            }

            request.Content = new StringContent(Serialize(body), Encoding.UTF8, "application/json");

            return request;
        }
    }
}
