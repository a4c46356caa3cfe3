/*
 * Holds an optional webhook, status, event type, document and From/To time range, plus a required
 * RequestedAt timestamp.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes;

public class WebhookBulkResendArgs {
    public Guid? WebhookId { get; set; }
    public WebhookDeliveryStatus? Status { get; set; }
    public WebhookTypes? EventType { get; set; }
    public Guid? DocumentId { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public DateTimeOffset RequestedAt { get; set; }
}
