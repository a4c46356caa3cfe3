/*
 * Delivery record for one webhook notification. It holds the application, event and entity it
 * refers to, when it was emitted, whether it was delivered, the attempt count, and details of the
 * last attempt.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Webhooks
{
    public class WebhookNotificationSummary
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public WebhookEventTypes Type { get; set; }
        public EntityTypes EntityType { get; set; }
        public Guid EntityId { get; set; }
        public DateTimeOffset DateEmitted { get; set; }
        public bool Notified { get; set; }
        public int Attempts { get; set; }
        public DateTimeOffset? DateLastAttempt { get; set; }
        /// <summary>
        /// LastResponseStatusCode is non-nullable and reads 0 unless set, unlike the nullable
        /// LastResponseTime and DateLastAttempt.
        /// </summary>
        public int LastResponseStatusCode { get; set; }
        public int? LastResponseTime { get; set; }
        public bool ErrorResponseAvailable { get; set; }
    }
}
