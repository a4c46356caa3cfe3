/*
 * Basic authentication credentials; both username and password are marked Required for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.TimestampRequester
{
	public class TimestampRequesterBasicAuthData
	{
		[Required]
		public string Username { get; set; }
		[Required]
		public string Password { get; set; }
	}
}
