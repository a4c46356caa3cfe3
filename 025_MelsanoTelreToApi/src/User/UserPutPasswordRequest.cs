/*
 * Carries a new password string for a user.
 */
namespace Melsano.TelreTo.Api.User
{
	public class UserPutPasswordRequest
	{
		public string Password { get; set; }
	}
}
