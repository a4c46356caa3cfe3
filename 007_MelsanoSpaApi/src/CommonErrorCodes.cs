/*
 * Numbers the error conditions the API can report. Unknown is zero and the rest count up from
 * BadCertificate at one, so each member's value comes from its position: inserting a member shifts
 * every one after it.
 */
namespace Melsano.Spa.Api
{
    public enum CommonErrorCodes
    {
        /// <summary>
        /// Zero is the enum default, so an error code field left unset reads as Unknown.
        /// </summary>
        Unknown = 0,

        BadCertificate = 1,

        SubscriptionNotFound,

        SubscriptionRequired,

        ApplicationNotFound,

        BadSubscription,

        NormalSubscriptionRequired,

        NotRegistered,

        AgentNotFound,

        AgentIsNotUser,

        InviteNotFound,

        ApplicationKeyNotFound,

        ApplicationDeleted,

        ApplicationNameExists,

        UserNotFound,

        InvalidClaimCode,

        SearchNotSupported,

        EmailDisabled,

        HttpsRequired,

        RoleMissing,

        UploadNotFound,

        PublicKeyAuthenticationExpired,

        NonceReused,

        InvalidNonceSignature,

        PublicKeyAuthenticationSessionMissing,

        InvalidPublicKeyAuthenticationSession,

        ChildNamespaceNotFound,

        OidcDisabled,

        RootPasswordHashNotFound,

        GrantIdError,

        PublicUploadDisabled,

        CaptchaTicketHeaderMissing,

        CaptchaTicketHeaderEmpty,

        CaptchaDisabled,

        InvalidCaptcha,

        InvalidCaptchaTicket,

        /// <summary>
        /// CaptchaRequired is 36, counted from BadCertificate = 1, so ActionDisabled below
        /// continues at 37.
        /// </summary>
        CaptchaRequired,

        // Members the engine uses, added after the first ones so stored values stay as they were.
        ActionDisabled,

        AlreadyExists,

        BlobNotFound,

        CaptchaDisabledButExpected,

        CaptchaInvalid,

        CaptchaResponseInvalid,

        CaptchaResponseParameterRequired,

        /// <summary>
        /// These names sit close to earlier ones such as CaptchaTicketHeaderEmpty but are separate
        /// members with their own values, not aliases, so the two compare unequal.
        /// </summary>
        CaptchaTicketEmpty,

        CaptchaTicketInvalid,

        CaptchaTicketMissing,

        CaptchaTicketNotFound,

        Certificate_NotMatching,

        Certificate_SignatureVerificationFailed,

        Challenge_Reused,

        Deleted,

        EmailSendingDisabled,

        EntityNotFound,

        GrantIdApiError,

        InvalidCode,

        InvalidHeader,

        InvalidModel,

        ItemNotFound,

        MissingUser,

        NoRoleSpecified,

        NotAllowed,

        NotFound,

        PublicKeyAuthentication_Expired,

        PublicKeyAuthentication_InvalidState,

        PublicKeyAuthentication_MissingState,

        RootSubscriptionNotAllowed,

        Unsupported,

        /// <summary>
        /// UserOrAgentNotFound is last, so appending members after it leaves every earlier value
        /// unchanged.
        /// </summary>
        UserOrAgentNotFound,
    }
}
