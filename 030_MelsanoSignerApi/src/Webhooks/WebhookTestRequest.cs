/*
 * Test request with an optional event type, null when omitted.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookTestRequest
    {
        public WebhookTypes? EventType { get; set; }
    }
}
