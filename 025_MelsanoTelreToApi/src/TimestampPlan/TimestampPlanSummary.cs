/*
 * Identifies a timestamp plan by id and name, with a read-only flag.
 */
using System;

namespace Melsano.TelreTo.Api.TimestampPlan
{
	public class TimestampPlanSummary
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool IsReadOnly { get; set; }
	}
}
