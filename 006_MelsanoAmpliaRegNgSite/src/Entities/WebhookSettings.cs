using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    /// <summary>
    /// Webhook settings an application keeps as JSON (Application.WebhookSettingsJson); the secret is stored apart.
    /// </summary>
    public class WebhookSettings
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public bool Enabled { get; set; }
    }
}
