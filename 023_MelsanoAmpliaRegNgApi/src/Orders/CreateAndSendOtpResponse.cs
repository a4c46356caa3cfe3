/*
 * Failable OTP response with a State and an optional resend wait.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CreateAndSendOtpResponse : FailableResponse<CreateAndSendOtpFailures>
	{
		public string State { get; set; }
		public int? CanResendIn { get; set; }
	}
}
