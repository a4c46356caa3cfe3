/*
 * Request carrying a State for success-OTP validation.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class ValidateSuccessOtpRequest
	{
		public string State { get; set; }
	}
}
