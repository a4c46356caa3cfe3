/*
 * Names numeric error codes as an internal enum. A number not listed here still casts to this type
 * but matches no member.
 */
namespace Melsano.Commons.Sms.Providers
{
    internal enum TwilioErrorCodes
    {
        Unknown = 0, // Placeholder, no real meaning!
        MessageRateLimit = 14107,
        InvalidToPhoneNumber = 21211,
        FromPhoneNotProvided = 21603,
        ToPhoneNotProvided = 21604,
        MessageMaximumSizeExceeded = 21617,
        NumberNotReachable = 21612,
        InvalidMobileNumber = 21614,
        RequestRateLimitExceeded = 51002
    }
}
