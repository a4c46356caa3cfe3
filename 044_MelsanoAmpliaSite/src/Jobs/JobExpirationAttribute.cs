using System;
using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;

namespace Melsano.Amplia.Site.Jobs;


/// <summary>
/// Sets the expiration of a Hangfire job after it enters its completed state.
/// This makes Hangfire automatically delete any history for execution provided the job succeeds.
/// </summary>
public class JobExpirationAttribute : JobFilterAttribute, IApplyStateFilter
{
    private readonly TimeSpan expiration;


	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="days">Time in days before the job execution is deleted.</param>
	/// <param name="hours">Time in hours before the job execution is deleted.</param>
	/// <param name="minutes">Time in minutes before the job execution is deleted.</param>
	/// <param name="seconds">Time in seconds before the job execution is deleted.</param>
	/// <remarks>
	/// <para>Time can be specified partially, e.g. it is possible to just specify it in hours, or hours and minutes.</para>
	/// </remarks>
	public JobExpirationAttribute(int days = 0, int hours = 0, int minutes = 0, int seconds = 0)
	{
		// Parts add up, so days: 1, hours: 12 gives 36 hours; with no arguments the timeout is
		// zero.
		expiration = TimeSpan.FromDays(days)
			+ TimeSpan.FromHours(hours)
			+ TimeSpan.FromMinutes(minutes)
			+ TimeSpan.FromSeconds(seconds);
	}


	/// <inheritdoc />
	public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
	{
		setExpiration(context);
	}


	/// <inheritdoc />
	public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
	{
		// Also set when a state is unapplied, so the timeout stays the same after the transition.
		setExpiration(context);
	}


	private void setExpiration(ApplyStateContext context)
	{
		context.JobExpirationTimeout = expiration;
	}
}
