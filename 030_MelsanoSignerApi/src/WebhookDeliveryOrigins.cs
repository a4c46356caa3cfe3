using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;


namespace Melsano.Signer.Api
{
    /// <summary>
    /// Values start at 1, so default(WebhookDeliveryOrigins) matches no member.
    /// </summary>
    public enum WebhookDeliveryOrigins
    {
        [Code("EVT")]
        Event = 1,

        [Code("RSD")]
        Resend = 2,

        [Code("TST")]
        Test = 3,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("BUL")]
        Bulk,
        [Melsano.DataAnnotations.Code("NOR")]
        Normal
    }
}
