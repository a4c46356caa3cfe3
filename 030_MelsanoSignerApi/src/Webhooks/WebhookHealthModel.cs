/*
 * Delivery counts split into succeeded, failed and not sent.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookHealthModel
    {
        public int Succeeded { get; set; }

        public int Failed { get; set; }

        public int NotSent { get; set; }
    }
}
