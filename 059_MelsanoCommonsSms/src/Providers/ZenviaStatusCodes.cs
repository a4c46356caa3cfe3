/*
 * Numeric status codes from Zenvia send replies. The provider treats BlockedInvalidNumber, and
 * Error with a number-related detail code, as a bad destination number.
 */
namespace Melsano.Commons.Sms.Providers
{
    enum ZenviaStatusCodes : int
    {
        BlockedSubscriberIsNotMobile = 1,
        BlockedInvalidNumber = 2,
        BlockedProhibitedDistribution = 3,
        BlockedNumberIsInBlackList = 4,
        BlockedProhibitedContent = 5,
        BlockedNumberIsInHlrBlockedList = 6,
        BlockedInvalidIccid = 7,
        BlockedNationalDdiIsProhibited = 8,
        BlockedInternationalDdiIsProhibited = 9,
        BlockedPortedToZenvia = 10,
        BlockedInvalidNumberInSendBundle = 11,
        Error = 99,
        Submitted = int.MaxValue
    }
}
