/*
 * Read view of webhook settings: auth type, target URL and an enabled flag, with no secret field.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Webhooks
{
    public class WebhookSettingsModel
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public bool Enabled { get; set; }
    }
}
