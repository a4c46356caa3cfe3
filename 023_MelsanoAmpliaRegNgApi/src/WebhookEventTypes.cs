/*
 * Webhook event kinds; the single member is 1, with a Code string.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum WebhookEventTypes
    {
        [Melsano.DataAnnotations.Code("ORD_SCH")]
        OrderStatusChanged = 1
    }
}
