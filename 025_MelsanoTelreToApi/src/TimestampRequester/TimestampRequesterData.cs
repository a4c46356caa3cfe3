/*
 * Requester input with a nullable authentication method and enabled flag, so absent values differ
 * from defaults.
 */
namespace Melsano.TelreTo.Api.TimestampRequester
{
	public class TimestampRequesterData
	{
		public string Name { get; set; }
		public string Url { get; set; }
		public string TsaPolicyId { get; set; }
		public AuthenticationMethods? AuthenticationMethod { get; set; }
		public bool? IsEnabled { get; set; }
	}
}
