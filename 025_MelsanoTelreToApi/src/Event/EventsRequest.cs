using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Event
{
	/// <summary>
	/// Filters for listing events; null or empty fields do not filter.
	/// </summary>
	public class EventsRequest
	{
		//
		// Summary:
		//     Return only events that occurred after this date.
		public DateTimeOffset? StartDate { get; set; }
		//
		// Summary:
		//     Return only events that occurred before this date.
		public DateTimeOffset? EndDate { get; set; }
		//
		// Summary:
		//     Filter by operation type.
		public List<Operations> Operations { get; set; }
		//
		// Summary:
		//     Filter by result.
		public bool? Success { get; set; }
	}
}
