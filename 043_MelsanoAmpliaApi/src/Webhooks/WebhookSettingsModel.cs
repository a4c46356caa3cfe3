/*
 * Webhook target settings: an authentication type, a URL checked by AbsoluteHypertextUrl when
 * non-empty, a secret and an enabled switch.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Webhooks
{
    public class WebhookSettingsModel
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        [AbsoluteHypertextUrl]
        public string Url { get; set; }

        public string Secret { get; set; }

        public bool Enabled { get; set; }
    }
}
