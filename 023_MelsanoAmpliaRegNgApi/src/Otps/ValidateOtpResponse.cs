/*
 * Failable OTP validation result carrying the order number and a success state.
 */
using Melsano.AmpliaRegNg.Api.Otps;

namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class ValidateOtpResponse : FailableResponse<ValidateOtpFailures>
	{
		public string OrderNumber { get; set; }
		public string SuccessOtpState { get; set; }
	}
}
