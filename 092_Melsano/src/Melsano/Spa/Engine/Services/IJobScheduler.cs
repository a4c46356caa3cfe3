using Hangfire;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// A generic interface for job schedulers supporting one-time and recurring tasks.<br/>
	/// Currently this interface is sufficient for our needs and its default implementation uses <see cref="Hangfire"/>.
	/// </summary>
	public interface IJobScheduler
	{
		/// <summary>
		/// Enqueues a one-time job to be processed immediately.
		/// </summary>
		string Enqueue<T>(Expression<Func<T, Task>> methodCall);

		/// <summary>
		/// Schedules a one-time job to be enqueued after specified delay.
		/// </summary>
		string Schedule<T>(Expression<Func<T, Task>> methodCall, TimeSpan delay);

		/// <summary>
		/// Schedules a one-time job to be enqueued at specified time.
		/// </summary>
		string Schedule<T>(Expression<Func<T, Task>> methodCall, DateTimeOffset enqueueOn);

		/// <summary>
		/// Defines or redefines a recurring job to be enqueued according to specified schedule.
		/// </summary>
		void AddOrUpdateRecurring<T>(string recurringJobId, Expression<Func<T, Task>> methodCall, string cronExpression, TimeZoneInfo timeZone = null, string queue = null);

		/// <summary>
		/// Removes the recurring job definition with specified identifier.
		/// </summary>
		void RemoveRecurringIfExists(string recurringJobId);
	}
}
