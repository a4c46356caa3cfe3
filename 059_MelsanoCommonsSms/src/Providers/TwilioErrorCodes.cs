/*
 * Twilio error codes the provider recognises. Unknown, set to int.MinValue, marks a reply whose
 * code could not be read.
 */
namespace Melsano.Commons.Sms.Providers
{
    enum TwilioErrorCodes
    {
        ToPhoneNotProvided = 21601,
        FromPhoneNotProvided = 21602,
        InvalidMobileNumber = 21603,
        RequestRateLimitExceeded = 20429,
        MessageRateLimit = 21610,
        InvalidToPhoneNumber = 21211,
        MessageMaximumSizeExceeded = 30001,
        GenericError = 11200,
        NumberNotReachable = 30008,
        Unknown = int.MinValue
    }
}
