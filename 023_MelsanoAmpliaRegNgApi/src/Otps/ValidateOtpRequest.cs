/*
 * Request validating a numeric OTP code for a State.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class ValidateOtpRequest
	{
		public string State { get; set; }
		public int OtpCode { get; set; }
	}
}
