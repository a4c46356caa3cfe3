/*
 * Error codes carried by ErrorModel, numbered consecutively from 0 to 48; Unknown is zero, so an
 * unset code reads as Unknown.
 */
using Melsano.DataAnnotations;

namespace Melsano.Audit.Api
{
    public enum ErrorCodes
    {
        Unknown = 0,

        /// <summary>
        /// Failures about certificates, subscriptions, applications, agents, invites and users,
        /// plus general request conditions such as HTTPS, email and missing roles.
        /// </summary>
        BadCertificate = 1,
        SubscriptionNotFound = 2,
        SubscriptionRequired = 3,
        ApplicationNotFound = 4,
        BadSubscription = 5,
        NormalSubscriptionRequired = 6,
        NotRegistered = 7,
        AgentNotFound = 8,
        AgentIsNotUser = 9,
        InviteNotFound = 10,
        ApplicationKeyNotFound = 11,
        ApplicationDeleted = 12,
        ApplicationNameExists = 13,
        UserNotFound = 14,
        InvalidClaimCode = 15,
        SearchNotSupported = 16,
        EmailDisabled = 17,
        HttpsRequired = 18,
        RoleMissing = 19,

        UploadNotFound = 20,

        /// <summary>
        /// Public-key sign-in failures: an expired authentication, a reused nonce, a bad nonce
        /// signature, and a missing or invalid session.
        /// </summary>
        PublicKeyAuthenticationExpired = 21,
        NonceReused = 22,
        InvalidNonceSignature = 23,
        PublicKeyAuthenticationSessionMissing = 24,
        InvalidPublicKeyAuthenticationSession = 25,

        ChildNamespaceNotFound = 26,

        OidcDisabled = 27,
        RootPasswordHashNotFound = 28,
        GrantIdError = 29,

        PublicUploadDisabled = 30,

        /// <summary>
        /// A missing captcha header and an empty one have separate codes, so each case can be
        /// reported on its own.
        /// </summary>
        CaptchaTicketHeaderMissing = 31,
        CaptchaTicketHeaderEmpty = 32,
        CaptchaDisabled = 33,
        InvalidCaptcha = 34,

        /// <summary>
        /// Not-found codes for this API's own entities.
        /// </summary>
        DeviceNotFound = 35,
        OrganizationNotFound = 36,
        InventoryNotFound = 37,

        /// <summary>
        /// Scan workflow failures, covering sessions, state, inventory keys, app versions, start
        /// requests, certificates, challenge signatures and invalid scans.
        /// </summary>
        ApiSessionExpired = 38,
        BadState = 39,
        InvalidInventoryKey = 40,
        ScanNotFound = 41,
        BadAppVersion = 42,
        WorkstationNotFound = 43,
        InvalidStartScanRequest = 44,
        InvalidCertificate = 45,
        InvalidChallengeSignature = 46,
        CertificatePolicyNotFound = 47,
        InvalidScan = 48
    }
}
