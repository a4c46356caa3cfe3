/*
 * Serializes webhook payloads to JSON and builds the outgoing POST request, adding the
 * authentication header that the application's settings call for.
 */
using System.Net.Http;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services;

public static class WebhookUtils
{
    /// <summary>
    /// Property names are written in camelCase and enums as their names. For example, Type =
    /// ConfirmOrder is written as "type":"ConfirmOrder".
    /// </summary>
    private static readonly JsonSerializerSettings JsonSerializerSettings = new()
    {
        Converters =
        [
            new StringEnumConverter(),
        ],
        ContractResolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy(),
        },
    };
    
    public static string Serialize(object obj) => JsonConvert.SerializeObject(obj, JsonSerializerSettings);

    public static HttpRequestMessage BuildRequest(object body, WebhookSettings webhookSettings, string? secret)
    {
        var result = new HttpRequestMessage(HttpMethod.Post, webhookSettings.Url);
        // A null or empty secret means the request is sent without any authentication header.
        if (!string.IsNullOrEmpty(secret))
        {
            switch (webhookSettings.AuthType)
            {
                case WebhookAuthenticationTypes.BasicAuth:
                    // The secret is used as-is for the Basic and Bearer parameters; this code does
                    // no encoding.
                    result.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", secret);
                    break;
                case WebhookAuthenticationTypes.ApiKeyBearerToken:
                    result.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", secret);
                    break;
                // StaticHeader puts the whole secret into the Authorization header, and
                // ApiKeyHeader sends it in X-Api-Key. An auth type not listed here adds no header.
                case WebhookAuthenticationTypes.StaticHeader:
                    result.Headers.Add("Authorization", secret);
                    break;
                case WebhookAuthenticationTypes.ApiKeyHeader:
                    result.Headers.Add("X-Api-Key", secret);
                    break;
            }
        }

        // The body is sent as UTF-8 JSON using the shared serializer settings.
        result.Content = new StringContent(Serialize(body), System.Text.Encoding.UTF8, "application/json");
        return result;
    }
}
