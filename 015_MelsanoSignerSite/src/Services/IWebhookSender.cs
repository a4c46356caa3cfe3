/*
 * Sends one payload of a webhook type to a webhook, with options and a CancellationToken, and
 * reports the outcome as a WebhookSendResult.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Json;

namespace Melsano.Signer.Site.Services;

public interface IWebhookSender
{
    Task<WebhookSendResult> SendAsync(WebhookJson webhook, WebhookTypes type, string payload, WebhookSendOptions options, CancellationToken ct);
}
