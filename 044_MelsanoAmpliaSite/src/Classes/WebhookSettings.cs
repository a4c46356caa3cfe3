/*
 * Holds the settings of one webhook: settings version, authentication type, URL, secret and
 * whether the webhook is enabled.
 */
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.Classes
{
    public class WebhookSettings
    {
        /// <summary>
        /// Versão das configurações. Default = 1
        /// </summary>
        public int Version { get; set; } = 1;
        public WebhookAuthenticationTypes AuthType { get; set; }
        public string Url { get; set; }

        public string Secret { get; set; }
        public bool Enabled { get; set; }
    }
}
