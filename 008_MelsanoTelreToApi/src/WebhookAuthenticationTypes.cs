/*
 * Json.NET writes these as member names, such as "Bearer", rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.TelreTo.Api
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum WebhookAuthenticationTypes
	{
		NoAuth = 0,
		Basic = 1,
		Bearer = 2,
		ApiKey = 3,
	}
}
