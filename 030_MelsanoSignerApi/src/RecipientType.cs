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
        // Other names the site sets (the authentication code routes, the notification builders) of the types the
        // notify job, the code checks and the transactions read.
        [Code("SMS")]
        Phone = Sms,
        [Code("SMS")]
        PhoneNumber = Sms,
        [Code("PUSH")]
        PushNotification = Push,
        [Code("WPP")]
        WhatsappPhone = Whatsapp,
    }
}
