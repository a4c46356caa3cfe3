/*
 * Maps order transaction subtypes to the coarser transaction types they are counted under. To
 * record a liveness event, a caller first gets the subtype from GetLivenessSubtype and then reads
 * its type from SubtypeToType; every other subtype is looked up in the table directly. The table
 * is built once by the static field initializer and is exposed only as IReadOnlyDictionary, and
 * nothing here changes it afterwards. A subtype with no entry has no type: the indexer throws
 * KeyNotFoundException for it, while TryGetValue returns false.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The transaction type of each order transaction subtype (the grouping the subtype list describes: e-mail and
    /// SMS sends, PS Bio enrolment/verification and checks, liveness start/completion per provider, Serpro queries,
    /// document checks, video identification, face authentication and ID capture).
    /// </summary>
    public static class OrderTransactionTypes
    {
        /// <summary>
        /// The started or completed transaction of a liveness by its provider: FortFace has its own
        /// subtypes, every FaceTec-based (and other) liveness counts as FaceTec.
        /// </summary>
        public static OrderTransactionSubtype GetLivenessSubtype(LivenessTypes livenessType, bool completed)
            => livenessType == LivenessTypes.FortFace
                ? (completed ? OrderTransactionSubtype.FortFaceLivenessCompleted : OrderTransactionSubtype.FortFaceLivenessStarted)
                : (completed ? OrderTransactionSubtype.FaceTecLivenessCompleted : OrderTransactionSubtype.FaceTecLivenessStarted);

        /// <summary>
        /// Many subtypes share one type. Every e-mail subtype maps to Email and every SMS subtype
        /// maps to Sms. Both providers' started liveness subtypes map to LivenessStarted and both
        /// completed ones map to LivenessCompleted. All the document check subtypes map to
        /// DocumentValidation, except DocumentValidationRequested, which maps to
        /// DocumentValidationStarted. Example: GetLivenessSubtype with completed true returns one
        /// of the two completed subtypes, and either one maps here to LivenessCompleted. The index
        /// initializer assigns through the indexer, so a repeated key silently overwrites the
        /// earlier entry instead of throwing.
        /// </summary>
        public static readonly IReadOnlyDictionary<OrderTransactionSubtype, OrderTransactionType> SubtypeToType = new Dictionary<OrderTransactionSubtype, OrderTransactionType>
        {
            [OrderTransactionSubtype.CertificateIssueInstructionsEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.CertificateIssueInstructionsSms] = OrderTransactionType.Sms,
            [OrderTransactionSubtype.OrderHolderIssuesCertificateEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderRevokeCertificateEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.AgentCertificateIssueInstructionsEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.AgentCertificateIssueInstructionsSms] = OrderTransactionType.Sms,
            [OrderTransactionSubtype.EarlyIssueKey2Email] = OrderTransactionType.Email,
            [OrderTransactionSubtype.EarlyIssueKey2Sms] = OrderTransactionType.Sms,
            [OrderTransactionSubtype.OrderApprovedEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderPendencyEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderVideoConferenceInviteEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderVideoIdentificationEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderOtpSms] = OrderTransactionType.Sms,
            [OrderTransactionSubtype.OrderOtpEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderCertificateRenewalAlertEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.NorletraPSBioEnroll] = OrderTransactionType.PSBioTransaction,
            [OrderTransactionSubtype.NorletraPSBioVerify] = OrderTransactionType.PSBioTransaction,
            [OrderTransactionSubtype.NorletraPSBioCpfExistsWithSource] = OrderTransactionType.PSBioCheck,
            [OrderTransactionSubtype.FaceTecLivenessStarted] = OrderTransactionType.LivenessStarted,
            [OrderTransactionSubtype.FaceTecLivenessCompleted] = OrderTransactionType.LivenessCompleted,
            [OrderTransactionSubtype.FortFaceLivenessStarted] = OrderTransactionType.LivenessStarted,
            [OrderTransactionSubtype.FortFaceLivenessCompleted] = OrderTransactionType.LivenessCompleted,
            [OrderTransactionSubtype.SerproCnpjEnterpriseQueried] = OrderTransactionType.Serpro,
            [OrderTransactionSubtype.DocumentValidationRequested] = OrderTransactionType.DocumentValidationStarted,
            [OrderTransactionSubtype.AcertpixDocumentoscopiaScore] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.AcertpixDocumentoscopiaLite] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.AcertpixDocumentoscopiaPro] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.AcertpixFacematch] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.DatavalidBasic] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.DatavalidFacial] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.DatavalidQRCode] = OrderTransactionType.DocumentValidation,
            [OrderTransactionSubtype.OnlineIssuanceInstructionsEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OnlineIssuanceInstructionsSms] = OrderTransactionType.Sms,
            [OrderTransactionSubtype.OrderVideoIdentificationStarted] = OrderTransactionType.VideoIdentificationStarted,
            [OrderTransactionSubtype.OrderVideoIdentificationCompleted] = OrderTransactionType.VideoIdentificationCompleted,
            [OrderTransactionSubtype.OrderHolderEmailValidationEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderPreValidationCompletedAlertEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderPreValidationRedoRequestedEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderPreValidationAttemptsReleasedEmail] = OrderTransactionType.Email,
            [OrderTransactionSubtype.OrderVideoConferenceFaceAuthentication] = OrderTransactionType.FaceAuthenticationCompleted,
            [OrderTransactionSubtype.PreValidationIdCaptureStarted] = OrderTransactionType.IdCaptureStarted,
            [OrderTransactionSubtype.PreValidationIdCaptureCompleted] = OrderTransactionType.IdCaptureCompleted,
            [OrderTransactionSubtype.PreValidationDocumentFaceMatching] = OrderTransactionType.DocumentFaceMatching,
        };
    }
}
