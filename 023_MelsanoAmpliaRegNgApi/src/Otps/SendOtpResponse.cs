/*
 * Failable OTP send result with an optional resend wait.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class SendOtpResponse : FailableResponse<SendOtpFailures>
	{
		public int? CanResendIn { get; set; }
	}
}
