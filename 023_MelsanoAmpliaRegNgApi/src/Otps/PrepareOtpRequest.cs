/*
 * Request that prepares an OTP for the given State.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class PrepareOtpRequest
	{
		public string State { get; set; }
	}
}
