/*
 * Test webhook content naming the organization, the webhook, a message and the send time.
 */
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookTestModel
    {
        public Guid OrganizationId { get; set; }

        public Guid WebhookId { get; set; }

        public string Message { get; set; }

        public DateTimeOffset SentAt { get; set; }
    }
}
