/*
 * Summarizes one recorded event and supplies a comparer that matches summaries on date, id,
 * operation, success and the details flag.
 */
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Event
{
	public class EventSummary
	{
		public Guid Id { get; set; }
		public DateTimeOffset Date { get; set; }
		public Operations Operation { get; set; }
		public bool? Success { get; set; }
		public bool HasDetails { get; set; }
		public string ClientLibId { get; set; }
		public string ClientLibVersion { get; set; }
	}

	public class EventSummaryComparer : EqualityComparer<EventSummary>
	{
		public override bool Equals(EventSummary x, EventSummary y)
		{
			// Reference check first: the same instance, or two nulls, count as equal.
			if (x == y) return true;
			if (x == null || y == null) return false;

			// ClientLibId and ClientLibVersion are ignored, so summaries that differ only there
			// compare equal.
			return x.Date == y.Date
				&& x.HasDetails == y.HasDetails
				&& x.Id == y.Id
				&& x.Operation == y.Operation
				&& x.Success == y.Success;
		}

		public override int GetHashCode(EventSummary obj)
		{
			// If Success is null, the lifted XOR becomes null and the hash falls back to 0.
			return ((obj.Date.GetHashCode() ^ obj.HasDetails.GetHashCode() ^ obj.Id.GetHashCode() ^ obj.Operation.GetHashCode()) ^ obj.Success?.GetHashCode()) ?? 0;
		}
	}
}
