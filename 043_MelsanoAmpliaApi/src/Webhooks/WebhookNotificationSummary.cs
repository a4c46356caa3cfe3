/*
 * Delivery record of one webhook notification. It holds the entity and event concerned, when it
 * was emitted, whether it was delivered, and details of the attempts so far.
 */
using Melsano.Amplia.Api.Webhooks;
using System;

namespace Melsano.Amplia.Api.Webhooks
{
    public class WebhookNotificationSummary
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public WebhookEventTypes Type { get; set; }
        public EntityTypes EntityType { get; set; }
        public Guid EntityId { get; set; }
        public DateTimeOffset DateEmitted { get; set; }
        public bool Notified { get; set; }
        public int Attempts { get; set; }
        public DateTimeOffset? DateLastAttempt { get; set; }
        public int? LastResponseStatusCode { get; set; }
        /// <summary>
        /// Both last-response fields are nullable, so null means no response has been recorded.
        /// </summary>
        public int? LastResponseTime { get; set; }
        public bool ErrorResponseAvailable { get; set; }
    }
}
