/*
 * Carries Microsoft Graph client credentials, a domain and a drive id, plus a check for whether
 * the integration can be used.
 */
namespace Melsano.Signer.Site.Configuration;

public class GraphConfig
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string DomainName { get; set; }
    public string DriveId { get; set; }
}

public static class GraphConfigExtensions
{
    /// <summary>
    /// Only null or empty strings fail the check, so whitespace-only values count as set.
    /// </summary>
    public static bool IsEnabled(this GraphConfig config)
    {
        return !string.IsNullOrEmpty(config.ClientId) &&
               !string.IsNullOrEmpty(config.ClientSecret) &&
               !string.IsNullOrEmpty(config.DomainName) &&
               !string.IsNullOrEmpty(config.DriveId);
    }
}
