namespace Melsano.Commons.SmsSender.Twilio;

/// <summary>
/// Values are the gateway's own error codes, so enum members parse directly from responses.
/// </summary>
public enum TwilioErrorCodes : int
{
    /// <summary>
    /// Zero is not a gateway code; it is the value used when no matching code was given.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Twilio ignores all HTTP requests above 60 MPS per account to protect service stability.
    /// </summary>
    MessageRateLimit = (14107),

    /// <summary>
    /// Indicates that the To phone number provided isn't capable of receiving SMS or isn't formatted correctly.
    /// </summary>
    InvalidToPhoneNumber = (21211),


    /// <summary>
    /// From parameter not provided.
    /// </summary>
    FromPhoneNotProvided = (21603),

    /// <summary>
    /// To value not provided.
    /// </summary>
    ToPhoneNotProvided = (21604),

    /// <summary>
    /// The number of SMS segments you are trying to send exceeds the queue limit set on your account.
    /// </summary>
    MessageMaximumSizeExceeded = (21617),

    /// <summary>
    /// Indicates that the number is not able to receive SMS due to being unreachable (i.e. airplane mode is on or network coverage is unavailable).
    /// </summary>
    NumberNotReachable = (21612),

    /// <summary>
    /// Indicates that you have attempted to send an SMS message to a phone number that is not in valid E.164 format (e.g. +16175551212).
    /// </summary>
    InvalidMobileNumber = (21614),

    /// <summary>
    /// Attempted API request rate has exceeded the 100-credit per second limit.
    /// </summary>
    RequestRateLimitExceeded = (51002),

}
