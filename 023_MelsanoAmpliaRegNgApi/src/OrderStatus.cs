using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Numeric order is not lifecycle order: 12 and 13 are waiting states placed after Issued and
    /// Revoked, so don't compare statuses with &lt; or &gt;.
    /// </summary>
    public enum OrderStatus
    {
        [Code("W_VAL")]
        WaitingValidation = 1,
        [Code("I_VAL")]
        InValidation = 2,
        [Code("W_RES")]
        WaitingResources = 3,
        [Code("W_CON")]
        WaitingConfirmation = 4,
        [Code("I_CON")]
        InConfirmation = 5,
        [Code("CANCELED")]
        Canceled = 6,
        [Code("PENDING")]
        Pending = 7,
        [Code("DECLINED")]
        Declined = 8,
        [Code("W_I")]
        WaitingIssue = 9,
        [Code("ISSUED")]
        Issued = 10,
        [Code("REV")]
        Revoked = 11,
        [Code("W_VID")]
        WaitingVideoIdentification = 12,
        [Code("W_ONIS")]
        WaitingOnlineIssue = 13,
        // Members the site (006) uses.
        [Code("W_I")] APPROVED = Approved, // the same status under its other name: validation sets Approved, the pre-validation gates check APPROVED
        [Code("W_I")] Approved = WaitingIssue, // the same status under its other name: the approval sets Approved and notifies the holder to issue, the holder issuance and the data lock read WaitingIssue
        [Code("ARC")] Archived = 16,
        [Code("BLO")] Blocked = 17,
        [Code("COMPLETE")] Completed = 18,
        [Code("CONFIRME")] Confirmed = 19,
        [Code("HP")] HolderPendency = 20,
        [Code("PC")] PartiallyConfirmed = 21,
        [Code("PA")] PendingApproval = 22,
        [Code("I_CON")] PendingConfirmation = InConfirmation, // the same status under its other name: an agent's start sets PendingConfirmation and its unlink reads it, the queue sets Reading, the confirmation signatures read InConfirmation
        [Code("PD")] PendingData = 23,
        [Code("PS")] PendingSubject = 24,
        [Code("I_VAL")] PendingValidation = InValidation, // the same status under its other name: an agent's start sets PendingValidation, the agreement acceptance and validation signatures read InValidation (Decided)
        [Code("I_CON")] Reading = InConfirmation, // the same status under its other name: the confirmation queue sets Reading, the confirmation signatures and pendency check InConfirmation
        [Code("RETURNED")] Returned = 26,
        [Code("WD")] WAITING_DOCUMENTOSCOPY = 27,
        [Code("WER")] WAITING_EXPERT_REVIEW = 28,
        [Code("WE")] WAITING_EXPIRATION = 29,
        [Code("W_VID")] WAITING_VIDEOIDENTIFICATION = WaitingVideoIdentification,
        [Code("WAITINGE")] WaitingEvidences = 30,
        [Code("WS")] WaitingSignatures = 31,
        [Code("WVIV")] WaitingVideoIdentificationValidation = 32,
        [Code("IV")] identityValidation = 33,
        [Code("ISSUED")] issued = Issued,
        [Code("PENDING")] pending = Pending,
        [Code("WAITINGS")] waitingSignature = 34,
        [Code("I_VAL")] OnValidation = InValidation,
        [Code("I_VAL")] Validating = InValidation,
        [Code("PENDING")] WithPendency = Pending,
        [Code("HP")] PendingHolder = HolderPendency,
        [Code("ISSUED")] CertificateIssued = Issued,
        [Code("W_I")] ValidationApproved = Approved,
        [Code("W_ONIS")] WaitingOnlineIssuance = WaitingOnlineIssue,
        [Code("W_VID")] ApprovedPendingVideoIdentification = WaitingVideoIdentification,
        [Code("CRE")] Created = 35,
        [Code("SUB")] Submitted = 36,
        [Code("ANA")] Analysing = 37,
        [Code("I_VAL")] Decided = InValidation, // the same status under its other name: the validation signatures read Decided, an agent's start sets InValidation (OnValidation, PendingValidation), and the agreement acceptance the signatures need takes only InValidation
        [Code("S39")] DecidedPendingAgreement = 39,
        [Code("IN_PRO")] InProcess = 40,
        [Code("W_VAL")] Info = WaitingValidation, // the same status under its other name: an order created without validation started sets Info, the agent's validation start and the validation across authorities take WaitingValidation
        [Code("NOT")] Notified = 42,
        [Code("PRE_APP")] PreApproved = 43,
        [Code("ONL_ISS")] OnlineIssuance = 44,
        [Code("S45")] PendingVideoConference = 45,
        [Code("S46")] PendingLivenessValidation = 46,
        [Code("S47")] PresentialHandlingCompleted = 47,
        [Code("S48")] RenewalAwaitingIssue = 48,
    }
}
