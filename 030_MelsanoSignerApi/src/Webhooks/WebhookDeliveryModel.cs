/*
 * One webhook delivery: target organization and webhook, event, status and origin, HTTP result,
 * duration and date.
 */
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookDeliveryModel
    {
        public Guid Id { get; set; }

        public Guid? OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public Guid? WebhookId { get; set; }

        public string WebhookUrl { get; set; }

        public WebhookTypes EventType { get; set; }

        public Guid? DocumentId { get; set; }

        public WebhookDeliveryStatus Status { get; set; }

        public WebhookDeliveryOrigins Origin { get; set; }

        /// <summary>
        /// Nullable, so a delivery can be recorded without an HTTP status.
        /// </summary>
        public int? HttpStatusCode { get; set; }

        public int DurationMilliseconds { get; set; }

        public DateTimeOffset Date { get; set; }

        public Guid? ResentFromId { get; set; }

        /// <summary>
        /// A plain Guid here, always holding a value, unlike the nullable EventId on WebhookModel.
        /// </summary>
        public Guid EventId { get; set; }
    }
}
