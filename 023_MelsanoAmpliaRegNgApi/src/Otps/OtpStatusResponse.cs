/*
 * OTP status: whether the code and invitation were sent, and the resend wait.
 */
namespace Melsano.AmpliaRegNg.Api.Otps
{
	public class OtpStatusResponse
	{
		public bool Sent { get; set; }
		public bool InvitationSent { get; set; }
		public int CanResendIn { get; set; }
	}
}
