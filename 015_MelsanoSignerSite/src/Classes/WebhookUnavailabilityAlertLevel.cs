using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum WebhookUnavailabilityAlertLevel
{
    /// <summary>
    /// Values rise with outage length, from None 0 to PausedAfterTwoDays 4; reordering changes that
    /// ordering.
    /// </summary>
    [Code("NON")]
    None,
    [Code("8H")]
    EightHours,
    [Code("24H")]
    OneDay,
    // Two days unavailable, but fewer failed events than the minimum that pauses the webhook.
    [Code("48N")]
    TwoDaysWithoutPausing,
    [Code("48H")]
    PausedAfterTwoDays
}
