/*
 * Request and response shapes for creating, editing and importing document flow actions, with a
 * shared base that holds per-step signing options. Two models accept rule users under both an
 * obsolete name and a current one. On each, a Newtonsoft.Json OnDeserialized callback moves the
 * legacy value into the current property after the object is filled. The import model extends the
 * create model with signature and evidence data, both for the action and for each rule user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using Melsano.DataAnnotations;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Users;

using Newtonsoft.Json;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// These are settings common to a flow action step. The bool and enum options are nullable, so
    /// an unset value can be told apart from an explicit false or from the enum's first member.
    /// </summary>
    public class BaseFlowActionData
    {
        public string OperatorEmail { get; set; }

        public int Step { get; set; }

        /// <summary>
        /// DataAnnotations validation rejects rule names longer than 250 characters, and null
        /// passes because MaxLength ignores null.
        /// </summary>
        [MaxLength(250)]
        public string? RuleName { get; set; }

        public string? Title { get; set; }

        public List<PrePositionedDocumentMarkModel>? PrePositionedMarks { get; set; }

        public bool? AllowElectronicSignature { get; set; }

        public bool? RequireSmsAuthenticationToSignElectronically { get; set; }

        public bool? RequireWhatsappAuthenticationToSignElectronically { get; set; }

        public bool? RequireAuthenticatorAppToSignElectronically { get; set; }

        public bool? RequireSelfieAuthenticationToSignElectronically { get; set; }

        public bool? RequireDatavalidAuthenticationToSignElectronically { get; set; }

        public bool? RequirePixAuthenticationToSignElectronically { get; set; }

        public bool? RequireLivenessAuthenticationToSignElectronically { get; set; }

        public bool? RequireIdScanAuthenticationToSignElectronically { get; set; }

        public bool? DisableEmailAuthenticationToSignElectronically { get; set; }

        public CertificateTypes? RequiredCertificateTypeToSign { get; set; }

        public bool? RequireCompanyCertificate { get; set; }

        public string? RequiredCompanyIdentifier { get; set; }

        public CertificateHolderTypes? RequiredCertificateHolderTypeToSign { get; set; }

        public bool? AllowTelrivikSignature { get; set; }

        public SignatureInitialsModes? SignatureInitialsMode { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }

    public class DocumentFlowEditResponse
    {
        /// <summary>
        /// Neither list is initialized, so both stay null until the code building the response
        /// assigns them.
        /// </summary>
        public List<RectifiedParticipantModel> RectifiedParticipants { get; set; }
        public List<string> MissingAnchors { get; set; }
    }

    public class FlowActionCreateModel : FlowActionCreateBaseModel
    {
        public ParticipantUserModel? User { get; set; }

        [Obsolete("Use RuleUsers")]
        public List<ParticipantUserModel>? SignRuleUsers { get; set; }

        public List<ParticipantUserModel>? RuleUsers { get; set; }

        public bool? DisableRefusal { get; set; }

        [SwaggerExclude]
        public Guid? TemplateRecipientId { get; set; }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from reading or writing this flag, so a request body
        /// cannot set it. It stays false unless code assigns it.
        /// </summary>
        [SwaggerExclude]
        [JsonIgnore]
        public bool TemplateStartingAction { get; set; }

        /// <summary>
        /// Runs after Newtonsoft.Json has populated the object. The legacy list is copied into
        /// RuleUsers only when RuleUsers is null or empty and the legacy list has items. For
        /// example, SignRuleUsers [a, b] with RuleUsers [] yields a new list [a, b], while
        /// RuleUsers [c] is kept and the legacy list is ignored. The copy is a new list holding the
        /// same item objects.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
#pragma warning disable CS0618
            // CS0618 is the obsolete-member warning, suppressed only around this single read.
            var legacyRuleUsers = SignRuleUsers;
#pragma warning restore CS0618
            if ((RuleUsers == null || RuleUsers.Count == 0) && legacyRuleUsers != null && legacyRuleUsers.Count > 0)
            {
                RuleUsers = new List<ParticipantUserModel>(legacyRuleUsers);
            }
        }
    }

    public class FlowActionEditModel : BaseFlowActionData
    {
        public Guid FlowActionId { get; set; }

        [Email]
        public string? ParticipantEmailAddress { get; set; }

        public string? ParticipantPhoneNumber { get; set; }

        [Obsolete("Use RuleUsers")]
        public List<SignRuleUserEditModel>? SignRuleUsers { get; set; }

        public List<SignRuleUserEditModel>? RuleUsers { get; set; }

        /// <summary>
        /// Added users and deleted ids travel as separate optional lists next to RuleUsers.
        /// </summary>
        public List<ParticipantUserModel>? AddedRuleUsers { get; set; }

        public List<Guid>? DeletedRuleUserIds { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public bool? DisableRefusal { get; set; }

        /// <summary>
        /// Unlike the create model, the fallback here fires only when RuleUsers is null, so an
        /// explicit empty RuleUsers stays empty even when SignRuleUsers has items. The legacy list
        /// is also assigned by reference rather than copied, so both properties point at the same
        /// list.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
#pragma warning disable CS0618
            var legacyRuleUsers = SignRuleUsers;
#pragma warning restore CS0618
            if (RuleUsers == null && legacyRuleUsers != null)
            {
                RuleUsers = legacyRuleUsers;
            }
        }
    }

    public class SignRuleUserEditModel
    {
        public Guid? UserId { get; set; }

        [Email]
        public string? EmailAddress { get; set; }

        public string? PhoneNumber { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }
        public string OperatorEmail { get; set; }
    }

    /// <summary>
    /// Extends the create model with an id, dates, signature and evidence fields. UpdateDate is
    /// non-nullable, so an import that omits it gets default(DateTimeOffset).
    /// </summary>
    public class FlowActionImportModel : FlowActionCreateModel
    {
        public Guid? Id { get; set; }

        public DateTimeOffset? CreationDate { get; set; }

        public DateTimeOffset UpdateDate { get; set; }

        public EvidencesImportData? Evidences { get; set; }

        public byte[]? EvidencesBytes { get; set; }

        public string? SignatureHash { get; set; }

        public string? SigningCertificateThumbprint { get; set; }

        public string? SignatureFieldName { get; set; }

        public bool? IsElectronicTimestamp { get; set; }

        [SwaggerExclude]
        public string? EvidencesSha256 { get; set; }

        [SwaggerExclude]
        public string? EvidencesStorageId { get; set; }

        public List<SignRuleUserImportModel>? SignRuleUsersInfo { get; set; }
    }

    /// <summary>
    /// Per-rule-user counterpart of the import fields. It adds signature and refusal dates and a
    /// refusal reason on top of the participant data it inherits.
    /// </summary>
    public class SignRuleUserImportModel : ParticipantUserModel
    {
        public EvidencesImportData? Evidences { get; set; }

        public byte[]? EvidencesBytes { get; set; }

        public string? SignatureHash { get; set; }

        public string? SigningCertificateThumbprint { get; set; }

        public string? SignatureFieldName { get; set; }

        public bool? IsElectronicTimestamp { get; set; }

        public DateTimeOffset? SignatureDate { get; set; }

        public DateTimeOffset? RefusalDate { get; set; }

        public string? RefusalReason { get; set; }

        [SwaggerExclude]
        public string? EvidencesSha256 { get; set; }

        [SwaggerExclude]
        public string? EvidencesStorageId { get; set; }
    }

    public class EvidencesImportData
    {
        public string? IpAddress { get; set; }

        public List<AuthenticationTypes>? AuthenticationTypes { get; set; }

        public string? AuthenticatedEmail { get; set; }

        public string? AuthenticatedPhoneNumber { get; set; }

        public string? AuthenticatedAccessCode { get; set; }

        public SelfieModel? AuthenticatedSelfie { get; set; }

        public GeolocationModel? Geolocation { get; set; }

        /// <summary>
        /// Non-nullable, so omitted input leaves it at default(DateTimeOffset) rather than null.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        public UploadModel? SignatureImage { get; set; }
    }
}
