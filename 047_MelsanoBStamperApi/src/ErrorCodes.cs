using System.Linq;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Represents the specific error codes resulting from API endpoint calls. IMPORTANT: any changes here must be made in the other api projects as well.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// The numbers are shared with other clients; append new codes at the end and never reuse a
        /// number.
        /// </summary>
        Unknown = 0,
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
        SubscriptionMismatch = 19,
        RoleMissing = 20,
        CustomerPortalCommunicationError = 21,
        InvalidTransactionInput = 22,
        CouldNotGetTransaction = 23,
        TransactionNotFound = 24,
        TransactionTimeout = 25,
        TooFewConfirmations = 26,
        SdkApiError = 27
    }
}
