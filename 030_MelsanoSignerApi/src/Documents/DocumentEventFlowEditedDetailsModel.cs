/*
 * Before-and-after record of a flow edit, split into added, deleted and edited actions. Each
 * EditedFlowActionModel pairs a current value with a Previous one, and almost every pair is
 * nullable, so fields that did not change can stay null. EditedParticipantUserModel adds the prior
 * e-mail and phone to a participant.
 */
using Melsano.Signer.Api.Users;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentEventFlowEditedDetailsModel
    {
        public List<EditedFlowActionModel> AddedActions { get; set; }

        public List<EditedFlowActionModel> DeletedActions { get; set; }

        public List<EditedFlowActionModel> EditedActions { get; set; }
    }

    public class EditedParticipantUserModel : ParticipantUserModel
    {
        public string PreviousEmail { get; set; }

        public string PreviousPhone { get; set; }
    }

    public class EditedFlowActionModel
    {
        public EditedFlowActionType Type { get; set; }

        public string RuleName { get; set; }

        public int? NumberRequiredSignatures { get; set; }

        /// <summary>
        /// Step and PreviousStep together show a move between steps, for example Step 3 with
        /// PreviousStep 1.
        /// </summary>
        public int? Step { get; set; }

        public int? PreviousStep { get; set; }

        public EditedParticipantUserModel EditedUser { get; set; }

        public List<EditedParticipantUserModel> EditedSignRuleUsers { get; set; }

        public string Title { get; set; }

        public string PreviousTitle { get; set; }

        public bool? AllowElectronicSignature { get; set; }

        public bool? PreviousAllowElectronicSignature { get; set; }

        /// <summary>
        /// Both authentication fields hold whole sequences, so the prior and the new sets are
        /// carried in full rather than as a difference.
        /// </summary>
        public IEnumerable<AuthenticationTypes> PreviousRequiredAuthenticationToSignElectronically { get; set; }

        public IEnumerable<AuthenticationTypes> RequiredAuthenticationToSignElectronically { get; set; }

        public CertificateHolderTypes? RequiredCertificateHolderType { get; set; }

        public CertificateHolderTypes? PreviousRequiredCertificateHolderType { get; set; }

        public string RequiredCompanyIdentifier { get; set; }

        public string PreviousRequiredCompanyIdentifier { get; set; }

        public SignatureInitialsModes? SignatureInitialsMode { get; set; }

        public SignatureInitialsModes? PreviousSignatureInitialsMode { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }

        public NotificationLanguage? PreviousNotificationLanguage { get; set; }
    }
}
