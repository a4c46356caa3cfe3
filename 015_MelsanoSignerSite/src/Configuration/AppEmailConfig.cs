namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Tracking defaults to on, while the unsubscribe option defaults to off.
/// </summary>
public class AppEmailConfig
{
    /// <summary>
    /// Indicates if the Unsubscribe option is on the Marketing Consent screen.
    /// </summary>
    public bool EnableUnsubscribe { get; set; }

    /// <summary>
    /// Indicates if the Open/Click tracking is enabled on emails.
    /// </summary>
    public bool EnableTracking { get; set; } = true;
}
