/*
 * Per-webhook failure tally: total and failed counts plus the last failure and last success times,
 * each nullable.
 */
using System;

namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookFailureSummaryModel
    {
        public Guid? OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public Guid? WebhookId { get; set; }

        public string WebhookUrl { get; set; }

        public int TotalCount { get; set; }

        public int FailedCount { get; set; }

        public DateTimeOffset? LastFailureDate { get; set; }

        public DateTimeOffset? LastSuccessDate { get; set; }
    }
}
