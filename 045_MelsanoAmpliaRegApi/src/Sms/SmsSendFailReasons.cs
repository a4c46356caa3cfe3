/*
 * Names four SMS send failure reasons, numbered 1 to 4; 0 names none.
 */
namespace Melsano.AmpliaReg.Api.Sms
{

    public enum SmsSendFailReasons
    {
        InternalServerError = 1,
        SmsDisabled = 2,
        NumberNotReachable = 3,
        InvalidMobileNumber = 4,
    }
}
