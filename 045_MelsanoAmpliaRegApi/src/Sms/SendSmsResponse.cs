/*
 * Reports whether the SMS was sent, with an optional failure reason.
 */
namespace Melsano.AmpliaReg.Api.Sms
{
    public class SendSmsResponse
    {
        public bool Sent { get; set; }
        public SmsSendFailReasons? FailReason { get; set; }
    }
}
