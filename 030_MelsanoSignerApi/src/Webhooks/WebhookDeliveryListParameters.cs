/*
 * Paged search over webhook deliveries by organization, webhook, status, event type, document and
 * a From-To time range.
 */
using Melsano.Spa.Api;
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookDeliveryListParameters : PaginatedSearchParams
    {
        /// <summary>
        /// Every filter here is nullable, so a request can leave any of them unset.
        /// </summary>
        public Guid? OrganizationId { get; set; }

        public bool? InstanceOnly { get; set; }

        public Guid? WebhookId { get; set; }

        public WebhookDeliveryStatus? Status { get; set; }

        public WebhookTypes? EventType { get; set; }

        public Guid? DocumentId { get; set; }

        public DateTimeOffset? From { get; set; }

        public DateTimeOffset? To { get; set; }
    }
}
