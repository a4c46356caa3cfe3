/*
 * User filters by username, a nullable blocked flag and a customer id.
 */
namespace Melsano.TelreTo.Api.User
{
	public class UserSearchRequest
	{
		public string Username { get; set; }
		public bool? IsBlocked { get; set; }
		public string CustomerId { get; set; }
	}
}
