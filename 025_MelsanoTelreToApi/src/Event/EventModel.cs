namespace Melsano.TelreTo.Api.Event
{
	/// <summary>
	/// Full event view with the details text.
	/// </summary>
	public class EventModel : EventSummary
	{
		//
		// Summary:
		//     The event details.
		public string Details { get; set; }
	}
}
