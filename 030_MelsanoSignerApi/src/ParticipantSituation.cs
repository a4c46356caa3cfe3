using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Progress situation of a participant in a flow step.
/// </summary>
public enum ParticipantSituation {
    /// <summary>
    /// Participant is Completed
    /// </summary>
    Completed,
    /// <summary>
    /// Participant is Pending
    /// </summary>
    Pending,
    // Members the site uses that this version lacked (appended).
    ALREADY_DONE,
    WAITING_ON
}
