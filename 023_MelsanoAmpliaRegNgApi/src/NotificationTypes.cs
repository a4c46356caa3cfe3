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
        [Code("AG")] AgentCertificateIssuanceAlert = 15,
        [Code("AU")] Automatic = 16,
        [Code("CA")] CertificateApproval = 17,
        [Code("CE")] CertificateAwaitingConfirmation = 18,
        [Code("C2")] CertificationRenewalAlert = 19,
        [Code("EI")] EarlyIssueKey2Alert = 20,
        [Code("HE")] HolderEmailValidationInstruction = 21,
        [Code("IS")] Issuance = 22,
        [Code("ON")] OnlineIssuanceNotificationEmail = 23,
        [Code("OA")] OrderApproved = 24,
        [Code("OR")] OrderApprovedAlert = 25,
        [Code("O2")] OrderPendencyAlert = 26,
        [Code("O3")] OrderPendingGeneration = 27,
        [Code("O4")] OrderPendingValidationWithAgent = 28,
        [Code("OW")] OrderWithPendency = 29,
        [Code("PV")] PreValidationCompletedAlert = 30,
        [Code("P2")] PreValidationLinkAccessFailed = 31,
        [Code("P3")] PreValidationOpened = 32,
        [Code("RV")] ResendVideoIdentificationInviteToHolder = 33,
        [Code("SP")] SendPreValidationLinkToHolder = 34,
        [Code("VC")] VideoConferenceEmailInvite = 35,
        [Code("V2")] VideoIdentificationNotificationEmail = 36,
        [Code("VI")] VideoconferenceInvite = VideoConferenceInvite,
        [Code("EV")] holderEmailValidation = HolderEmailValidation,
        [Code("11")] CertificateExpiration = 37,
    }
}
