/*
 * Sends one push notification by POSTing a JSON model to a configured endpoint. SendAsync builds
 * the model, buildRequest turns it into a request with the API key header, and a client from the
 * factory sends it. Failed responses are logged and then raised as exceptions.
 */
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services;

public class PushNotificationSender : IPushNotificationSender
{
    const String ApiPath = "/api/push-notifications";
    private readonly ILogger<PushNotificationSender> logger;
    private readonly IHttpClientFactory clientFactory;
    private readonly IOptions<PushNotificationConfig> pushNotificationConfig;

    public PushNotificationSender(ILogger<PushNotificationSender> logger, IHttpClientFactory clientFactory, IOptions<PushNotificationConfig> pushNotificationConfig)
    {
        this.logger = logger;
        this.clientFactory = clientFactory;
        this.pushNotificationConfig = pushNotificationConfig;
    }
    private HttpRequestMessage buildRequest(PushNotificationModel model)
    {
        var uri = new Uri(new Uri(pushNotificationConfig.Value.Endpoint), ApiPath);
        var requestMsg = new HttpRequestMessage(HttpMethod.Post, uri);
        requestMsg.Headers.Add("X-Api-Key", pushNotificationConfig.Value.ApiKey);
        requestMsg.Content = new StringContent(WebhookUtils.Serialize(model), Encoding.UTF8, "application/json");
        return requestMsg;
    }
    public async Task SendAsync(string deviceToken, string subject, string body, string actionUrl = null)
    {
        var model = new PushNotificationModel
        {
            DeviceToken = deviceToken,
            Subject = subject,
            Content = body,
            ActionUrl = actionUrl
        };
        var request = buildRequest(model);
        var client = clientFactory.CreateClient();

        var response = await client.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // The body is read here because the exception thrown below does not include it. An
            // empty body is logged as "<Empty>".
            var responseString = await response.Content.ReadAsStringAsync();
            logger.LogError("Webhook error: Status Code {0} ReasonPhrase {1} \r\nResponse: {2} for request:\r\n{3}", (int)response.StatusCode, response.ReasonPhrase, responseString.Length > 0 ? responseString : "<Empty>", response.RequestMessage.RequestUri);
        }
        // After logging, this throws HttpRequestException, so callers still see the failure.
        response.EnsureSuccessStatusCode();
    }
}
