/*
 * New user input, where Username is Required and Password is not.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.User
{
	public class UserPostRequest
	{
		[Required]
		public string Username { get; set; }
		public string Password { get; set; }
	}
}
