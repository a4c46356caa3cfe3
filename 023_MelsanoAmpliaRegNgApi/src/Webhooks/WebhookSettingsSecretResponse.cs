/*
 * Returns the webhook secret string separately from the other settings.
 */
namespace Melsano.AmpliaRegNg.Api.Webhooks
{
    public class WebhookSettingsSecretResponse
    {
        public string Secret { get; set; }
    }
}
