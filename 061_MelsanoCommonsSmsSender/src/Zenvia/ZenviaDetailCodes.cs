namespace Melsano.Commons.SmsSender.Zenvia;

/// <summary>
/// Detail codes sent with the status code; the values come from the gateway and must not be
/// renumbered.
/// </summary>
public enum ZenviaDetailCodes : int
{
    /// <summary>
    /// Message sent
    /// </summary>
    MessageSent = 0,

    /// <summary>
    /// Message cancelled by the API user
    /// </summary>
    MessageCanceled = 2,

    /// <summary>
    /// Empty message contents
    /// </summary>
    EmptyMessageContent = 10,

    /// <summary>
    /// Invalid JSON body
    /// </summary>
    BadBody = 11,

    /// <summary>
    /// The message body contains too many characters
    /// </summary>
    MessageContentOverflow = 12,

    /// <summary>
    /// Recipient's phone number is in invalid in this message.
    /// This is a mandatory parameter.&nbsp;Required format: CountryCode + AreaCode + PhoneNumber (no spaces).(example: 5511990011111)
    /// </summary>
    IncorrectOrIncompleteToNumber = 13,

    /// <summary>
    /// Empty phone number
    /// </summary>
    EmptyToNumber = 14,

    /// <summary>
    /// Message schedule in invalid
    /// </summary>
    BadSchedule = 15,

    /// <summary>
    /// Id parameter exceeds the maximum allowed number of 16 characters
    /// </summary>
    IdOverflow = 16,

    /// <summary>
    /// &nbsp;User-defined external callback URL invalid.
    /// Notes:
    /// - If <see cref="ZenviaDetailCodes.BadUrl"/></br> is zero, your URL is submitted to a backend system responsible for decoding/encoding the parameters.
    /// - If <see cref="ZenviaDetailCodes.BadUrl"/> is greater than zero, this is a parameter validation code. Example of parameters validated:
    ///     - empty string
    ///     - regex validation for character before '?'&nbsp;
    /// </summary>
    BadUrl = 17,

    /// <summary>
    /// From informed is invalid or doesn't match the account configuration
    /// </summary>
    BadFrom = 18,

    /// <summary>
    /// The field Id is mandatory when sending more than 1 message (/sendmany endpoint)
    /// </summary>
    IdRequired = 21,

    /// <summary>
    /// Two or more Ids informed for the same task
    /// </summary>
    IdConflict = 80,

    /// <summary>
    /// Message accepted by the platform for delivery
    /// </summary>
    Queued = 100,

    /// <summary>
    /// Message sent to operator for onward delivery
    /// </summary>
    SentToOperator = 110,

    /// <summary>
    /// Delivery status unavailable (the operator do not provide status)
    /// </summary>
    ConfirmationUnavailable = 111,

    /// <summary>
    /// Message delivered / Received by the mobile
    /// </summary>
    ReceivedByMobile = 120,

    /// <summary>
    /// Message blocked (generic)
    /// </summary>
    Blocked = 130,

    /// <summary>
    /// Message blocked by predictive cleansing
    /// </summary>
    BlockedByPredictiveCleansing = 131,

    /// <summary>
    /// Message cancelled&nbsp;(another informed the cancellation)
    /// </summary>
    AlreadyCanceled = 132,

    /// <summary>
    /// Message content is awaiting validation
    /// </summary>
    ContentInAnalysis = 133,

    /// <summary>
    /// Message content is not allowed (GSM alliance forbidden words for example)
    /// </summary>
    BlockedByForbiddenContent = 134,

    /// <summary>
    /// Network/operator wont give support for long messages (send single, with truncated content)
    /// </summary>
    BadAggregate = 135,

    /// <summary>
    /// Message not delivered in the time predicted by the operator.&nbsp;Message discarded. This is a very generic status, more explanation on the second code will come
    /// </summary>
    Expired = 136,

    /// <summary>
    /// Number not covered in our systems
    /// </summary>
    NumberNotCovered = 140,

    /// <summary>
    /// International sending not allowed for this account
    /// </summary>
    InternationalSendingNotAllowed = 141,

    /// <summary>
    /// Provided number is known as inactive for the operator
    /// </summary>
    InactiveNumber = 145,

    /// <summary>
    /// Message expired in operator queue (contact could not be reached)
    /// </summary>
    ExpiredInOperator = 150,

    /// <summary>
    /// There was an error while trying to reach the operator
    /// </summary>
    OperatorNetworkError = 160,

    /// <summary>
    /// Message content&nbsp;is refused by operator
    /// </summary>
    RejectedByOperator = 161,

    /// <summary>
    /// Message cancelled or blocked by operator
    /// </summary>
    CancelledOrBlockedByOperator = 162,

    /// <summary>
    /// Any error at the server
    /// </summary>
    BadMessage = 170,

    /// <summary>
    /// Invalid phone number (example:11-99998888)
    /// </summary>
    BadNumber = 171,

    /// <summary>
    /// Empty value for a mandatory parameter
    /// </summary>
    MissingParameter = 172,

    /// <summary>
    /// Target message Id informed on cancel method not found
    /// </summary>
    MessageIdNotFound = 180,

    /// <summary>
    /// This code is used when there is an internal error we cant trace&nbsp;its nature, our apologies.
    /// </summary>
    UnknownError = 190,

    /// <summary>
    /// Message(s) sent from account, response for /[un]schedule methods
    /// </summary>
    MessagesSent = 200,

    /// <summary>
    /// Account exceeded sending limits creating schedule jobs
    /// </summary>
    ScheduledAccountLimitReached = 210,

    /// <summary>
    /// No content or file size is ZERO on sendfile method
    /// </summary>
    FileEmptyOrNotSent = 240,

    /// <summary>
    /// File on sendfile is large than limit accepted
    /// </summary>
    FileTooLarge = 241,

    /// <summary>
    /// File received has format issues and is not readable by our software
    /// </summary>
    FileReadError = 242,

    /// <summary>
    /// At least 1 received message is pending to be processed at Messages endpoint
    /// </summary>
    ReceivedMessagesFound = 300,

    /// <summary>
    /// No messages at Messages endpoint awaiting to be retrieved
    /// </summary>
    NoReceivedMessagesFound = 301,

    /// <summary>
    /// Callback URL informed is reachable for HTTP POST
    /// </summary>
    EntitySaved = 400,

    /// <summary>
    /// Missing or invalid credentials
    /// </summary>
    AuthenticationError = 900,

    /// <summary>
    /// Account is restricted from sending from&nbsp;an "Alpha" Source
    /// </summary>
    AccountTypeNotSupportThisOperation = 901,

    /// <summary>
    /// Account will reach its monthly API quota of messages on sending request&nbsp;(message goes to queue, since the system is&nbsp;delayed&nbsp;notification&nbsp;to account manager or user to be set)
    /// </summary>
    AccountLimitReached = 990,

    /// <summary>
    /// API will not perform the requested service, for security reasons
    /// </summary>
    WrongOperationRequested = 998,

    /// <summary>
    /// 999 is only </br><see cref="ZenviaStatusCodes.Error"/>
    /// </summary>
    UnknownError999 = 999
}
