/*
 * Returns a single count from a bulk resend.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookBulkResendResponse
    {
        public int Count { get; set; }
    }
}
