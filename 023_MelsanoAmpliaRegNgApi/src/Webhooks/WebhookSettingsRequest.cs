/*
 * Adds Secret to the settings fields. WebhookSettingsModel lacks this field, while
 * WebhookSettingsSecretResponse carries it by itself.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Webhooks
{
    public class WebhookSettingsRequest
    {
        public WebhookAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }

        public bool Enabled { get; set; }

        public string Secret { get; set; }
    }
}
