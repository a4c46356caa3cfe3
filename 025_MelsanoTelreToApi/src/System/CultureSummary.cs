/*
 * Pairs a culture id with its display name.
 */
namespace Melsano.TelreTo.Api.System
{
	public class CultureSummary
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
	}
}
