using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Role of the participant that will receive the notification.
/// </summary>
public enum ParticipantNotificationType {
    /// <summary>
    /// The participant is a signer.
    /// </summary>
	Signer,
    /// <summary>
    /// The participant is an approver.
    /// </summary>
    Approver,
    /// <summary>
    /// The participant is an observer.
    /// </summary>
    Observer,
    /// <summary>
    /// The participant is an owner.
    /// </summary>
    Owner,
    // Members the site uses that this version lacked (appended).
    Approve,
    DocumentCreator,
    FlowActionApprover,
    FlowActionSigner,
    Observation,
    Observe,
    ObserverAccess,
    Sign
}
