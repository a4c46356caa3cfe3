/*
 * Webhook settings in request form, derived from WebhookSettingsData.
 */
namespace Melsano.Signer.Api
{
    public class WebhookSettingsRequest : WebhookSettingsData
    {
        public bool Enabled { get; set; }
    }
}
