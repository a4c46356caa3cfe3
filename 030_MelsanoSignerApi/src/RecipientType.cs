using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    /// <summary>
    /// Members have no explicit values, so reordering them changes their numeric values.
    /// </summary>
    public enum RecipientType
    {
        [Code("EMAIL")]
        Email,

        [Code("SMS")]
        Sms,

        [Code("PUSH")]
        Push,

        [Code("WPP")]
        Whatsapp,
        // Members the site uses that this version lacked (appended).
        Phone,
        PhoneNumber,
        PushNotification,
        WhatsappPhone
    }
}
