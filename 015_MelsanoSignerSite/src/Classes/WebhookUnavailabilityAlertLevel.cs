using Melsano.DataAnnotations;

namespace Melsano.Signer.Site.Classes;

public enum WebhookUnavailabilityAlertLevel
{
    /// <summary>
    /// Values rise with outage length, from None 0 to PausedAfterTwoDays 3; reordering changes that
    /// ordering.
    /// </summary>
    [Code("NON")]
    None,
    [Code("8H")]
    EightHours,
    [Code("24H")]
    OneDay,
    [Code("48H")]
    PausedAfterTwoDays
}
