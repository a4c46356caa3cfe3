/*
 * Webhook delivery outcomes tied to three-letter codes. Values are pinned from 1 to 4, and the
 * later NotSent and SuspensionActive take implicit values 5 and 6.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;


namespace Melsano.Signer.Api
{
    public enum WebhookDeliveryStatus
    {
        [Code("SUC")]
        Succeeded = 1,

        [Code("FAI")]
        Failed = 2,

        [Code("SKP")]
        Skipped = 3,

        [Code("SUS")]
        Suspended = 4,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("NSE")]
        NotSent,
        [Melsano.DataAnnotations.Code("SAC")]
        SuspensionActive
    }
}
