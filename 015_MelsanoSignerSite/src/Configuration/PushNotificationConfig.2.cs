/*
 * Holds the push notification endpoint, an API key and an off switch.
 */
namespace Melsano.Signer.Site.Configuration;

public class PushNotificationConfig
{
    public bool Disabled { get; set; }

    public string Endpoint { get; set; } = "https://portal.notifications.example/";

    public string ApiKey { get; set; }
}

public static class PushNotificationConfigExtensions
{
    public static bool IsEnabled(this PushNotificationConfig config)
    {
        // ApiKey has no default, so this returns false until a key is set, even when Disabled is
        // false.
        return !config.Disabled && !string.IsNullOrEmpty(config.Endpoint) && !string.IsNullOrEmpty(config.ApiKey);
    }
}
