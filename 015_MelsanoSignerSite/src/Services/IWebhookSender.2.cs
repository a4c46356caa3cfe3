/*
 * Sends one webhook model using the given webhook settings, cancellable through a token.
 */
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes.Json;

namespace Melsano.Signer.Site.Services
{
    public interface IWebhookSender
    {
        Task SendAsync(WebhookJson webhook, WebhookModel model, CancellationToken ct);
    }
}
