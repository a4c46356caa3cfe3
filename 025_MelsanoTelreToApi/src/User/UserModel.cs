/*
 * Extends a user summary with an email and admin, password and deletability flags.
 */
namespace Melsano.TelreTo.Api.User
{
	public class UserModel : UserSummary
	{
		public string Email { get; set; }
		public bool IsAdmin { get; set; }
		public bool HasPassword { get; set; }
		public bool CanDelete { get; set; }
	}
}
