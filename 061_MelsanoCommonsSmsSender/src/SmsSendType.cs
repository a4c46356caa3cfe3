namespace Melsano.Commons.SmsSender;
/// <summary>
/// The explicit values start at 1, so a default of zero matches no send type.
/// </summary>
public enum SmsSendType
{
    /// <summary>
    /// Send a SMS with a message. That message will not be validated for one time password
    /// </summary>
    Message = 1,

    /// <summary>
    /// Send a SMS with Token. Used for sending SMS with one time password
    /// </summary>
    Token = 2,

    /// <summary>
    /// Send a SMS using the Token service but se use a message if it fails
    /// </summary>
    TokenToMessageFallback = 3,

    /// <summary>
    /// Sent as a WhatsApp message instead of an SMS
    /// </summary>
    Whatsapp = 4,

    /// <summary>
    /// Accepted by the gateway, which sends it later
    /// </summary>
    Accepted = 5,

    /// <summary>
    /// Sent by the gateway
    /// </summary>
    Sent = 6
}
