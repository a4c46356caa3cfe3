/*
 * Holds the push notification endpoint and an encrypted API key.
 */
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Configuration
{
    public class PushNotificationConfig
    {
        public bool Disabled { get; set; }

        public string Endpoint { get; set; } = "https://portal.push-provider.example/";

        [AutoEncrypt]
        public string ApiKey { get; set; }
    }

    public static class PushNotificationConfigExtensions
    {
        /// <summary>
        /// Pushes are enabled only when they are not disabled and both the endpoint and the API key
        /// are set. The endpoint has a default, so a missing API key alone keeps pushes off.
        /// </summary>
        public static bool IsEnabled(this PushNotificationConfig config)
            => !config.Disabled
                && !string.IsNullOrEmpty(config.Endpoint)
                && !string.IsNullOrEmpty(config.ApiKey)
                ;
    }
}
