/*
 * Numbers the API's error conditions, which ErrorModel carries. Only Unknown is given an explicit
 * value, so every other member takes its value from its position.
 */
namespace CyvoNex.Cadastro.Api
{
    public enum ErrorCodes
    {
        Unknown = 0,

        /// <summary>
        /// Values count up from 1 here by position. BadCertificate is 1, CannotAssignCargo is 34
        /// and WebHookCallFailed is 36, so inserting or reordering entries changes numbers already
        /// in use.
        /// </summary>
        BadCertificate,
        SubscriptionNotFound,
        SubscriptionRequired,
        ApplicationNotFound,
        BadSubscription,
        NormalSubscriptionRequired,
        NotRegistered ,
        AgentNotFound ,
        AgentIsNotUser ,
        InviteNotFound ,
        ApplicationKeyNotFound ,
        ApplicationDeleted ,
        ApplicationNameExists ,
        UserNotFound ,
        InvalidClaimCode ,
        SearchNotSupported ,
        EmailDisabled ,
        HttpsRequired ,
        RoleMissing ,
        UploadNotFound ,
        PublicKeyAuthenticationExpired ,
        NonceReused ,
        InvalidNonceSignature ,
        PublicKeyAuthenticationSessionMissing,
        InvalidPublicKeyAuthenticationSession,
        ChildNamespaceNotFound ,
        MissingCartorioId ,
        IgnoredSubscriptionData ,
        InvalidSubscriptionType,
        InvalidUf,
        CartorioAlreadyExists,
        EmpresaAlreadyExists,
        BadCns,
        CannotAssignCargo,
        ApiNotUsed,
        WebHookCallFailed,
    }
}
