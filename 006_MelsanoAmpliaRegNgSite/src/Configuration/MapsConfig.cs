/*
 * Holds Azure Maps settings, with a default endpoint and optional credentials.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class MapsConfig
{
    public string AzureEndpointUrl { get; set; } = "https://atlas.microsoft.com/";
    public string AzureClientId { get; set; }
    public string AzurePrimaryKey { get; set; }
}

public static class MapsConfigExtensions
{
    /// <summary>
    /// Either credential on its own counts as configured. The endpoint is not checked because it
    /// already has a default.
    /// </summary>
    public static bool IsAzureConfigured(this MapsConfig mapConfig)
    {
        return !string.IsNullOrEmpty(mapConfig.AzureClientId) || !string.IsNullOrEmpty(mapConfig.AzurePrimaryKey);
    }
}
