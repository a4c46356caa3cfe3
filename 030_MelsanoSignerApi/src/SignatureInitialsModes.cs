/*
 * Signature-initials modes, each paired with a three-letter code through the Code attribute.
 * Implicit numbering runs from None 0 to ViaApi 7, so new members go at the end to keep existing
 * values.
 */
using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    public enum SignatureInitialsModes
    {
        [Code("NON")]
        None,

        [Code("OPT")]
        Optional,

        [Code("REQ")]
        Required,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("DIS")]
        Disabled,
        [Melsano.DataAnnotations.Code("NIN")]
        NoInitials,
        [Melsano.DataAnnotations.Code("NOR")]
        Normal,
        [Melsano.DataAnnotations.Code("UGE")]
        UsedGeneral,
        [Melsano.DataAnnotations.Code("VAP")]
        ViaApi
    }
}
