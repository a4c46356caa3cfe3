using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// NoAuth is zero, so an unset value equals NoAuth, code NOA.
    /// </summary>
    public enum WebhookAuthenticationTypes
    {
        [Code("NOA")]
        NoAuth,

        [Code("BAS")]
        Basic,

        [Code("BEA")]
        Bearer,

        [Code("XAK")]
        ApiKey,

        [Code("HMA")]
        HmacSignature,
        // Another name of HmacSignature (organization webhooks get their secret as HmacHeader; the sender signs HmacSignature).
        [Melsano.DataAnnotations.Code("HHE")]
        HmacHeader = HmacSignature,
        // Another name of NoAuth (the default; the site's webhook check exempts None from the token).
        [Melsano.DataAnnotations.Code("NON")]
        None = NoAuth
    }
}
