/*
 * Webhook settings extended with delivery health counts.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookSummaryModel : WebhookSettingsModel
    {
        public WebhookHealthModel Health { get; set; }
    }
}
