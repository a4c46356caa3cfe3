/*
 * Outcome and time of a recurring task's last run; both are nullable so either can be left null.
 */
using System;

namespace Melsano.TelreTo.Api.TaskStatus
{
	public class RecurringTaskStatus
	{
		public bool? Successful { get; set; }
		public DateTimeOffset? LastExecution { get; set; }
	}
}
