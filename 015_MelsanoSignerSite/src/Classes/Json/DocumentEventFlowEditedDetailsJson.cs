using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Details of a flow edit event (added, deleted and edited actions and observers), stored as JSON
/// and read back as the API's DocumentEventFlowEditedDetailsModel, so the names match it.
/// </summary>
public class DocumentEventFlowEditedDetailsJson
{
    public List<EditedFlowActionJson> AddedActions { get; set; }

    public List<EditedFlowActionJson> DeletedActions { get; set; }

    public List<EditedFlowActionJson> EditedActions { get; set; }
}

/// <summary>
/// One flow action or observer as edited, each value beside the one it held before the edit.
/// </summary>
public class EditedFlowActionJson
{
    public EditedFlowActionType Type { get; set; }

    public string RuleName { get; set; }

    public int? NumberRequiredSignatures { get; set; }

    public int? Step { get; set; }

    public int? PreviousStep { get; set; }

    public EditedParticipantUserJson EditedUser { get; set; }

    public List<EditedParticipantUserJson> EditedSignRuleUsers { get; set; }

    public string Title { get; set; }

    public string PreviousTitle { get; set; }

    public bool? AllowElectronicSignature { get; set; }

    public bool? PreviousAllowElectronicSignature { get; set; }

    public bool? AllowTelrivikSignature { get; set; }

    public bool? PreviousAllowTelrivikSignature { get; set; }

    public string OperatorEmail { get; set; }

    public string PreviousOperatorEmail { get; set; }

    public IEnumerable<AuthenticationTypes> RequiredAuthenticationToSignElectronically { get; set; }

    public IEnumerable<AuthenticationTypes> PreviousRequiredAuthenticationToSignElectronically { get; set; }

    public CertificateHolderTypes? RequiredCertificateHolderType { get; set; }

    public CertificateHolderTypes? PreviousRequiredCertificateHolderType { get; set; }

    public CertificateTypes? RequiredCertificateType { get; set; }

    public CertificateTypes? PreviousRequiredCertificateType { get; set; }

    public string RequiredCompanyIdentifier { get; set; }

    public string PreviousRequiredCompanyIdentifier { get; set; }

    public SignatureInitialsModes? SignatureInitialsMode { get; set; }

    public SignatureInitialsModes? PreviousSignatureInitialsMode { get; set; }

    public NotificationLanguage? NotificationLanguage { get; set; }

    public NotificationLanguage? PreviousNotificationLanguage { get; set; }
}

/// <summary>
/// A participant of an edited action with the e-mail, phone and operator e-mail held before the edit.
/// </summary>
public class EditedParticipantUserJson
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Identifier { get; set; }

    public string Email { get; set; }

    public string PreviousEmail { get; set; }

    public string Phone { get; set; }

    public string PreviousPhone { get; set; }

    public string OperatorEmail { get; set; }

    public string PreviousOperatorEmail { get; set; }
}
