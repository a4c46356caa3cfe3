using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// The role of the participant in the flow action.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum FlowActionType {
    /// <summary>
    /// Used when the role of the participant in the flow action is <c>Signer</c>.
    /// </summary>
    Signer,
    /// <summary>
    /// Used when the role of the participant in the flow action is <c>Approver</c>.
    /// </summary>
    Approver,
    /// <summary>
    /// Used when the role of the participant in the flow action is <c>SignRule</c>.
    /// </summary>
    SignRule,
    /// <summary>
    /// Used when the role of the participant in the flow action is <c>ApproverRule</c>.
    /// </summary>
    ApproverRule,
    // Members the site uses that this version lacked (appended).
    CircularAnd,
    CircularOr,
    EVIDENCE,
    NotifiersGroup,
    RuleAction,
    Sign,
    Signature,
    SignerEmail,
    SignerMultipleCnpjAllNeed,
    SignerMultipleCnpjAnyoneCan,
    SignerRule,
    SignersGroup,
    UserSignature,
    VisualRepresentationAction
}
