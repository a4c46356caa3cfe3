/*
 * User input: admin and blocked flags and a customer id.
 */
namespace Melsano.TelreTo.Api.User
{
	public class UserData
	{
		public bool IsAdmin { get; set; }
		public string CustomerId { get; set; }
		public bool IsBlocked { get; set; }
	}
}
