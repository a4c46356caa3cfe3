using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Indicates the format of a recipient's address.
/// </summary>
public enum ParticipantRecipientType {
    /// <summary>
    /// Participant will receive e-mail notifications.
    /// </summary>
	Email = 0,
    /// <summary>
    /// Participant will receive notifications by SMS.
    /// </summary>
    SMS,
    /// <summary>
    /// Participant will receive notifications by the Whatsapp messaging channel.
    /// </summary>
    Whatsapp,
    // Members the site uses that this version lacked (appended).
    None
}
