/*
 * Delivers a webhook as a JSON POST. buildRequest targets the configured URL, attaches the token
 * according to the authentication type, and serializes the model through WebhookUtils.Serialize,
 * which writes camel-case names and enums as strings. SendAsync gets a client from the factory and
 * sends the request. On a non-success status it logs the status code, reason, response body and
 * request URI, and then EnsureSuccessStatusCode raises the exception to the caller.
 */
namespace Melsano.Signer.Site.Services;

using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Sends a webhook notification via an HTTP request.
/// </summary>
public class WebhookSender : IWebhookSender {
    private readonly ILogger<WebhookSender> logger;
    private readonly IHttpClientFactory clientFactory;

    /// <summary>
    /// Creates a new instance of the <see cref="WebhookSender"/>  class.
    /// </summary>
    public WebhookSender(ILogger<WebhookSender> logger, IHttpClientFactory clientFactory) {
        this.logger = logger;
        this.clientFactory = clientFactory;
    }

    /// <summary>
    /// For Basic and Bearer, the stored token is used as the Authorization credential with no
    /// encoding applied here. ApiKey sends the token in an X-Api-Key header. Any other type leaves
    /// the request without authentication.
    /// </summary>
    private HttpRequestMessage buildRequest(WebhookJson webhookSettings, WebhookModel model) {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, webhookSettings.Url);

        // add authentication header
        switch (webhookSettings.AuthType) {
            case WebhookAuthenticationTypes.Basic:
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", webhookSettings.Token);
                break;
            case WebhookAuthenticationTypes.Bearer:
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webhookSettings.Token);
                break;
            case WebhookAuthenticationTypes.ApiKey:
                // https://www.redocly.com/blog/api-key-location
                request.Headers.Add("X-Api-Key", webhookSettings.Token);
                break;
        }

        // add post content
        request.Content = new StringContent(
            WebhookUtils.Serialize(model),
                Encoding.UTF8,
                "application/json");

        return request;
    }

    /// <inheritdoc />
    public async Task SendAsync(WebhookJson webhook, WebhookModel model, CancellationToken ct) {
        HttpRequestMessage request = buildRequest(webhook, model);
        HttpClient client = clientFactory.CreateClient();
        
        HttpResponseMessage response = await client.SendAsync(request, ct);
        if (!response.IsSuccessStatusCode) {
            string responseContent = await response.Content.ReadAsStringAsync(ct);
            // An empty body is logged as <Empty>, so the log entry still shows a value for the
            // response.
            string responseText = responseContent.Length > 0 ? responseContent : "<Empty>";
            // Log HttpResponse because EnsureSuccessStatusCode() throws a HttpRequestException and response is lost
            logger.LogError("Webhook error: Status Code" + " {0} ReasonPhrase {1} \r\n" + "Response: {2} for request:\r\n{3}", (int)response.StatusCode, response.ReasonPhrase, responseText, response.RequestMessage.RequestUri);
        }
        // This runs after the logging step, so a failed status still reaches the caller as an
        // exception. On success it does nothing.
        response.EnsureSuccessStatusCode();
    }
}

/// <summary>
/// Utilities used to send a webhook notification.
/// </summary>
public static class WebhookUtils {

    /// <summary>
    /// Serializes a message to JSON using camel case.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string Serialize(object obj) {
        // The settings are built anew on each call. For example, an enum property Status with
        // value Pending is written as "status":"Pending", because the enum converter keeps member
        // names as declared.
        JsonSerializerSettings settings = new() {
            Converters = new List<JsonConverter> { new StringEnumConverter() },
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            }
        };

        return JsonConvert.SerializeObject(obj, settings);
    }
}
