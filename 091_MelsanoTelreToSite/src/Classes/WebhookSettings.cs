using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// A subscription's outgoing webhook settings, stored as JSON in Subscription.WebhookSettingsJson.
    /// </summary>
    public class WebhookSettings
    {
        public WebhookAuthenticationTypes AuthType { get; set; }
        public string Url { get; set; }
        public string Secret { get; set; }
        public bool Enabled { get; set; }
    }
}
