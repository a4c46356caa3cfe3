/*
 * Pairs an alert kind from AlertTypes with a free-text details string.
 */
namespace Melsano.TelreTo.Api.Alert
{
	public class AlertModel
	{
		public AlertTypes Type { get; set; }
		public string Details { get; set; }
	}
}
