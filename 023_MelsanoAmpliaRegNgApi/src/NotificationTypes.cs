using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The types of notification that can be made against a Certificate Order
    /// </summary>
    public enum NotificationTypes
    {
        /// <summary>
        /// Certificate issue request notification
        /// </summary>
        [Code("IC")]
        IssueCertificate = 0,
        /// <summary>
        /// A certificateo order has been approved and is awaiting issue
        /// </summary>
        [Code("AC")]
        ApprovedCertificate = 1,
        /// <summary>
        /// A certificated has been issued
        /// </summary>
        [Code("CI")]
        CertificateIssued = 2,
        /// <summary>
        /// Certificate revocation notification
        /// </summary>
        [Code("CR")]
        CertificateRevoked = 3,
        /// <summary>
        /// An invitation to join a video conference was sent
        /// </summary>
        [Code("VI")]
        VideoConferenceInvite = 4,
        /// <summary>
        /// Certificate near renewal alert notification
        /// </summary>
        [Code("RA")]
        CertificateRenewalAlert = 5,
        /// <summary>
        /// Agent certificate issuance notification
        /// </summary>
        [Code("AI")]
        AgentCertificateIssuance = 6,
        /// <summary>
        /// Key 2 issuance warning notification
        /// </summary>
        [Code("K2")]
        EarlyIssueKey2 = 7,
        /// <summary>
        /// Order 'pendency' state notification
        /// </summary>
        [Code("OP")]
        OrderPendency = 8,
        /// <summary>
        /// A video identification process link was sent to holder
        /// </summary>
        [Code("VD")]
        VideoIdentificationLink = 9,
        /// <summary>
        /// Holder issuance via app
        /// </summary>
        [Code("OI")]
        OnlineIssuance = 10,
        /// <summary>
        /// Holder email validation notification
        /// </summary>
        [Code("EV")]
        HolderEmailValidation = 11,
        /// <summary>
        /// Pre validation was completed
        /// </summary>
        [Code("PA")]
        PreValidationCompleted = 12,
        /// <summary>
        /// Pre validation redo was requested
        /// </summary>
        [Code("PR")]
        PreValidationRedoRequested = 13,
        /// <summary>
        /// The pre validation attempts limit was changed
        /// </summary>
        [Code("PT")]
        PreValidationAttemptsReleased = 14,
        // Members the site (006) uses.
        [Code("AI")] AgentCertificateIssuanceAlert = AgentCertificateIssuance, // the notify job's names for the contract's notifications; the names orders are notified under join the one the job sends
        [Code("IC")] Automatic = IssueCertificate, // a pre-approved order's holder, told of its creation with the issue keys
        [Code("CI")] CertificateApproval = CertificateIssued, // the online issuance's, handed on as the issued certificate's notice
        [Code("AI")] CertificateAwaitingConfirmation = AgentCertificateIssuance, // the agent issuance's pre-preparation gives the holder issue key 2
        [Code("RA")] CertificationRenewalAlert = CertificateRenewalAlert,
        [Code("K2")] EarlyIssueKey2Alert = EarlyIssueKey2,
        [Code("EV")] HolderEmailValidationInstruction = HolderEmailValidation,
        [Code("IC")] Issuance = IssueCertificate, // the approval's holder notice, whose date the approval date command reads
        [Code("OI")] OnlineIssuanceNotificationEmail = OnlineIssuance,
        [Code("IC")] OrderApproved = IssueCertificate, // the approval's holder notice with issue key 2
        [Code("OR")] OrderApprovedAlert = 25,
        [Code("OP")] OrderPendencyAlert = OrderPendency,
        [Code("OR")] OrderPendingGeneration = OrderApprovedAlert, // the approval's notice to the validation agent
        [Code("PA")] OrderPendingValidationWithAgent = PreValidationCompleted, // the pre-validation completion's notice to the validation agent
        [Code("OP")] OrderWithPendency = OrderPendency,
        [Code("PA")] PreValidationCompletedAlert = PreValidationCompleted,
        [Code("PT")] PreValidationLinkAccessFailed = PreValidationAttemptsReleased, // the release of the attempts' notice
        [Code("EV")] PreValidationOpened = HolderEmailValidation, // the pre-validation invites, whose sending the resend wait reads
        [Code("VD")] ResendVideoIdentificationInviteToHolder = VideoIdentificationLink,
        [Code("EV")] SendPreValidationLinkToHolder = HolderEmailValidation,
        [Code("VI")] VideoConferenceEmailInvite = VideoConferenceInvite,
        [Code("VD")] VideoIdentificationNotificationEmail = VideoIdentificationLink,
        [Code("VI")] VideoconferenceInvite = VideoConferenceInvite,
        [Code("EV")] holderEmailValidation = HolderEmailValidation,
        [Code("11")] CertificateExpiration = 37,
    }
}
