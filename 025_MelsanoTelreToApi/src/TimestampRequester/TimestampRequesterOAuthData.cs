/*
 * Bearer token input for OAuth authentication, marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.TimestampRequester
{
	public class TimestampRequesterOAuthData
	{
		[Required]
		public string Token { get; set; }
	}
}
