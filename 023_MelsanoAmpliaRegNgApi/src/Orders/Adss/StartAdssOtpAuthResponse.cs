/*
 * Result of starting Adss OTP authentication, with failures and the phone and email the codes were
 * sent to.
 */
namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartAdssOtpAuthResponse : FailableResponse<AdssAuthenticationFailures>
    {
        public string SentToPhone { get; set; }
        public string SentToEmail { get; set; }
    }
}
