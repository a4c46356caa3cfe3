using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Melsano.Signer.Api;

/// <summary>
/// Format/type of the participant searched.
/// </summary>
public enum ParticipantQueryTypes
{
	/// <summary>
	/// Participant is searched by the name.
	/// </summary>
	Name = 0,
    /// <summary>
    /// Participant is searched by the identifier.
    /// </summary>
    Identifier,
    /// <summary>
    /// Participant is searched by the email.
    /// </summary>
    Email,
    /// <summary>
    /// Participant is searched by the phone number.
    /// </summary>
    Phone,
    // Members the site uses that this version lacked (appended).
    IDENTIFIERS
}
