/*
 * Identifies a user by id and username, with a blocked flag and a customer id.
 */
namespace Melsano.TelreTo.Api.User
{
	public class UserSummary
	{
		public string Id { get; set; }
		public string Username { get; set; }
		public bool IsBlocked { get; set; }
		public string CustomerId { get; set; }
	}
}
