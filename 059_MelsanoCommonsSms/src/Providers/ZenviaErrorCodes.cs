/*
 * Holds two internal enums that turn raw numbers into names by cast. The detail codes are sparse
 * and spread from 0 to 999, while the status codes run densely from 0 to 10.
 */
namespace Melsano.Commons.Sms.Providers
{
    /// <summary>
    /// Because of the gaps, a cast never fails. Enum.IsDefined tells a listed code from an unlisted
    /// one: 3 casts to this type but is not defined.
    /// </summary>
    internal enum ZenviaDetailCodes
    {
        MessageSent =  0,
        MessageCanceled =  2,
        EmptyMessageContent = 10,
        BadBody = 11,
        MessageContentOverflow = 12,
        IncorrectOrIncompleteToNumber = 13,
        EmptyToNumber = 14,
        BadSchedule = 15,
        IdOverflow = 16,
        BadUrl = 17,
        BadFrom = 18,
        IdRequired = 21,
        IdConflict = 80,
        Queued = 100,
        SentToOperator = 110,
        ConfirmationUnavailable = 111,
        ReceivedByMobile = 120,
        Blocked = 130,
        BlockedByPredictiveCleansing = 131,
        AlreadyCanceled = 132,
        ContentInAnalysis = 133,
        BlockedByForbiddenContent = 134,
        BadAggregate = 135,
        Expired = 136,
        NumberNotCovered = 140,
        InternationalSendingNotAllowed = 141,
        InactiveNumber = 145,
        ExpiredInOperator = 150,
        OperatorNetworkError = 160,
        RejectedByOperator = 161,
        CancelledOrBlockedByOperator = 162,
        BadMessage = 170,
        BadNumber = 171,
        MissingParameter = 172,
        MessageIdNotFound = 180,
        UnknownError = 190,
        MessagesSent = 200,
        ScheduledAccountLimitReached = 210,
        FileEmptyOrNotSent = 240,
        FileTooLarge = 241,
        FileReadError = 242,
        ReceivedMessagesFound = 300,
        NoReceivedMessagesFound = 301,
        EntitySaved = 400,
        AuthenticationError = 900,
        AccountTypeNotSupportThisOperation = 901,
        AccountLimitReached = 990,
        WrongOperationRequested = 998,
        /// <summary>
        /// UnknownError (190) and UnknownError999 (999) are separate members, so a check against
        /// one does not match the other.
        /// </summary>
        UnknownError999 = 999
    }

    /// <summary>
    /// These values are contiguous, so any number from 0 to 10 has a name and any other number does
    /// not.
    /// </summary>
    internal enum ZenviaStatusCodes
    {
        /// <summary>
        /// Zero is the default, so an uninitialized status reads as Ok.
        /// </summary>
        Ok = 0,
        Scheduled = 1,
        Sent = 2,
        Delivered = 3,
        NotReceived = 4,
        BlockedNoCoverage = 5,
        BlockedBlacklisted = 6,
        BlockedInvalidNumber = 7,
        BlockedContentNotAllowedOrMessageExpired = 8,
        Blocked = 9,
        Error = 10
    }

}
