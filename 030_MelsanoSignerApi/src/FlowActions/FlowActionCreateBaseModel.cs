/*
 * Holds the data for creating one flow action: the participant, the action type, the required
 * action count, XAdES options and anchored marks, along with the shared settings inherited from
 * BaseFlowActionData. CopyTo transfers these settings onto another instance. A
 * post-deserialization hook moves the legacy signature count into NumberRequiredActions, so
 * payloads that send only the older field still set the newer one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.DocumentMark;

namespace Melsano.Signer.Api.FlowActions
{
    public class FlowActionCreateBaseModel : BaseFlowActionData
    {
        public ParticipantUserModel User { get; set; }

        public FlowActionType Type { get; set; }

        /// <summary>
        /// Only the deserialization hook below reads this field. CopyTo does not transfer it, so a
        /// copy carries the count only through NumberRequiredActions.
        /// </summary>
        [System.Obsolete("Use NumberRequiredActions")]
        public int? NumberRequiredSignatures { get; set; }

        public int? NumberRequiredActions { get; set; }

        public bool? AllowRuleFlowToContinueIfRefused { get; set; }

        public XadesOptionsModel XadesOptions { get; set; }

        public List<AnchoredDocumentMarkModel> AnchoredMarks { get; set; }

        /// <summary>
        /// Copies the action settings but not User, so the destination keeps its own participant.
        /// The list properties are assigned by reference, so the source and destination then share
        /// the same PrePositionedMarks and AnchoredMarks lists, and a change made through one is
        /// seen through the other.
        /// </summary>
        public void CopyTo(FlowActionCreateBaseModel destination)
        {
            destination.Type = Type;
            destination.Step = Step;
            destination.NumberRequiredActions = NumberRequiredActions;
            destination.RuleName = RuleName;
            destination.AllowRuleFlowToContinueIfRefused = AllowRuleFlowToContinueIfRefused;
            destination.Title = Title;
            destination.PrePositionedMarks = PrePositionedMarks;
            destination.AnchoredMarks = AnchoredMarks;
            destination.AllowElectronicSignature = AllowElectronicSignature;
            destination.RequireSmsAuthenticationToSignElectronically = RequireSmsAuthenticationToSignElectronically;
            destination.RequireSmsAuthenticationToSignElectronically = RequireSmsAuthenticationToSignElectronically;
            destination.RequireWhatsappAuthenticationToSignElectronically = RequireWhatsappAuthenticationToSignElectronically;
            destination.RequireAuthenticatorAppToSignElectronically = RequireAuthenticatorAppToSignElectronically;
            destination.RequireSelfieAuthenticationToSignElectronically = RequireSelfieAuthenticationToSignElectronically;
            destination.RequireDatavalidAuthenticationToSignElectronically = RequireDatavalidAuthenticationToSignElectronically;
            destination.RequirePixAuthenticationToSignElectronically = RequirePixAuthenticationToSignElectronically;
            destination.RequireLivenessAuthenticationToSignElectronically = RequireLivenessAuthenticationToSignElectronically;
            destination.RequireIdScanAuthenticationToSignElectronically = RequireIdScanAuthenticationToSignElectronically;
            destination.DisableEmailAuthenticationToSignElectronically = DisableEmailAuthenticationToSignElectronically;
            destination.RequiredCertificateTypeToSign = RequiredCertificateTypeToSign;
            destination.RequireCompanyCertificate = RequireCompanyCertificate;
            destination.RequiredCompanyIdentifier = RequiredCompanyIdentifier;
            destination.RequiredCertificateHolderTypeToSign = RequiredCertificateHolderTypeToSign;
            destination.XadesOptions = XadesOptions;
            destination.AllowTelrivikSignature = AllowTelrivikSignature;
            destination.SignatureInitialsMode = SignatureInitialsMode;
            destination.NotificationLanguage = NotificationLanguage;
        }

        /// <summary>
        /// Runs after a serializer that honors OnDeserialized has filled the object. Example: a
        /// payload with NumberRequiredSignatures = 2 and no NumberRequiredActions ends with
        /// NumberRequiredActions = 2. When both values are present, NumberRequiredActions is left
        /// as sent.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (!NumberRequiredActions.HasValue)
            {
                if (NumberRequiredSignatures.HasValue)
                {
                    NumberRequiredActions = NumberRequiredSignatures;
                }
            }
        }
    }
}
