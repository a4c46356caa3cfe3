/*
 * Pairs a time zone id with its display name.
 */
namespace Melsano.TelreTo.Api.System
{
	public class TimeZoneSummary
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
	}
}
