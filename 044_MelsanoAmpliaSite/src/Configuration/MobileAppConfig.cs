namespace Melsano.Amplia.Site.Configuration;

/// <summary>
/// The defaults point to the public store pages and apply when configuration gives no value.
/// </summary>
public class MobileAppConfig
{
    /// <summary>
    /// The name of the mobile app used in the AmpliaWSP environment.
    /// Defaults to "Web PKI".
    /// </summary>
    public string Name { get; set; } = "Web PKI";
    /// <summary>
    /// The final uri component used when redirecting in the main Web.PKI site. Should be the same in all environments.
    /// Defaults to "lcn".
    /// </summary>
    public string CodeSuffix { get; set; } = "lcn";
    /// <summary>
    /// Mobile App iOS Store Uri.
    /// </summary>
    public Uri IOSStoreUri { get; set; } = new("https://itunes.apple.com/app/id1390701957");
    /// <summary>
    /// Mobile App Android Google Play Store Uri.
    /// </summary>
    public Uri AndroidStoreUri { get; set; } = new("https://play.google.com/store/apps/details?id=com.lacunasoftware.webpki");
}
