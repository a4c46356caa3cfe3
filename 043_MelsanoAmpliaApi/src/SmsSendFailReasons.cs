/*
 * Four SMS sending failure reasons numbered from 1; 0 matches none.
 */
namespace Melsano.Amplia.Api
{
    public enum SmsSendFailReasons
    {
        InternalServerError = 1,
        SmsDisabled = 2,
        NumberNotReachable = 3,
        InvalidMobileNumber = 4,
    }
}
