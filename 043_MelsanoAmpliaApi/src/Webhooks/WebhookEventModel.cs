/*
 * Webhook payload: the event type with the related order and certificate models, either of which
 * may be null.
 */
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Orders;

namespace Melsano.Amplia.Api.Webhooks
{
    public class WebhookEventModel
    {
        public WebhookEventTypes Type { get; set; }
        public OrderModel2 Order { get; set; }
        public CertificateModel2 Certificate { get; set; }
    }
}
