/*
 * Groups the status of two recurring refresh tasks, one for transaction counts and one for
 * transaction limits.
 */
namespace Melsano.TelreTo.Api.TaskStatus
{
	public class RecurringTaskStatusModel
	{
		public RecurringTaskStatus RefreshTransactionCount { get; set; }
		public RecurringTaskStatus RefreshTransactionLimits { get; set; }
	}
}
