/*
 * Reports which SMS targets, principal or alternative, an OTP may use.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class PrepareOtpResponse
	{
		public bool CanSendSmsToPrincipal { get; set; }
		public bool CanSendSmsToAlternative { get; set; }
	}
}
