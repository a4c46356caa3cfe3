/*
 * Webhook envelope: event type, a Data object able to hold any payload, event id, time of
 * occurrence, API version and a test flag.
 */
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookModel
    {
        /// <summary>
        /// A constant only; nothing here assigns it to ApiVersion.
        /// </summary>
        public const string CurrentApiVersion = "1";

        public WebhookTypes Type { get; set; }

        public object Data { get; set; }

        public Guid? EventId { get; set; }

        public DateTimeOffset? OccurredAt { get; set; }

        public string ApiVersion { get; set; }

        public bool IsTest { get; set; }
    }
}
