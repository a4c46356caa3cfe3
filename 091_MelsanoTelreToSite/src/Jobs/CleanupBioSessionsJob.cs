/*
 * Marks stale Bio sessions as expired in one set-based update per run, then schedules another run
 * through Hangfire while batches come back full. A session qualifies when it has neither an expiry
 * nor an end date. It must also either have started before the API session window plus grace, or
 * never have started and been created before the URL window plus grace.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BaseJob = Melsano.Spa.Engine.Jobs.BaseJob;

namespace Melsano.TelreTo.Site.Jobs;

public class CleanupBioSessionsJob : BaseJob
{
	private readonly ITimeProvider _timeProvider;
	private readonly IOptions<BioConfig> _bioConfig;
	private readonly AppDbContext _dbContext;

	public CleanupBioSessionsJob(
		ITimeProvider timeProvider,
		IOptions<BioConfig> bioConfig,
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		AppDbContext dbContext
	) : base(loggerFactory, executionLocator)
	{
		_timeProvider = timeProvider;
		_bioConfig = bioConfig;
		_dbContext = dbContext;
	}

	[CustomDisableConcurrentExecution(timeoutInSeconds: 1)]
	public Task RunAsync(IJobCancellationToken jct) =>
		base.RunAsync(null, jct, ct => runAsync(ct), useLock: false);

	private async Task runAsync(CancellationToken ct)
	{
		var now = _timeProvider.Now;
		// Example: at 12:00, with a 30 minute BioApiSessionExpiration and a 10 minute grace
		// period, startedFrom is 11:20, so only sessions started before 11:20 qualify.
		var startedFrom = now - _bioConfig.Value.BioApiSessionExpiration - _bioConfig.Value.CleanupExpirationGracePeriod;
		var createdFrom = now - _bioConfig.Value.BioSessionUrlExpiration - _bioConfig.Value.CleanupExpirationGracePeriod;

		var batchSize = _bioConfig.Value.CleanupExpirationBatchSize;
		// ExecuteUpdateAsync sets DateExpiredUtc to the run's time inside the database without
		// loading entities. Ordering by Id makes each batch take the lowest matching Ids.
		var rowsAffected = await _dbContext.BioSessions
			.Where(bs =>
				// without "DateExpired" and "DateEnded"
				bs.DateExpiredUtc == default &&
				bs.DateEndedUtc == default &&
				(
					(
						// started from
						bs.DateStartedUtc != default &&
						bs.DateStartedUtc < startedFrom.UtcDateTime
					) ||
					(
						// not yet started and created from
						bs.DateStartedUtc == default &&
						bs.DateCreatedUtc < createdFrom.UtcDateTime
					)
				)
			)
			.OrderBy(bs => bs.Id)
			.Take(batchSize)
			.ExecuteUpdateAsync(setters =>
				setters.SetProperty(bs => bs.DateExpiredUtc, now.UtcDateTime),
				ct
			);

		//run again while maximum number of records were updated
		if(rowsAffected == batchSize)
		{
			// If exactly batchSize sessions were pending, the follow-up run finds none, updates 0
			// rows and ends the chain.
			Schedule(_bioConfig.Value.CleanupExpirationBatchDelay);
		}
	}

	public static void Schedule(TimeSpan delay)
	{
		BackgroundJob.Schedule<CleanupBioSessionsJob>(
			j => j.RunAsync(JobCancellationToken.Null),
			delay
		);
	}
}
