/*
 * Deletes used OTP records whose keep-until time has passed. Each SQL statement removes at most
 * 1000 rows, and the statement repeats while it removed exactly 1000 and the job has not been
 * cancelled.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Jobs;

public class CleanupUsedOtpsJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly ITimeProvider timeProvider;

	public CleanupUsedOtpsJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, EntitiesRepository entitiesRepository, ITimeProvider timeProvider) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.timeProvider = timeProvider;
	}

	[DisableConcurrentExecution(timeoutInSeconds: 1)]
	public async Task RunAsync(IJobCancellationToken jct)
	{
		await RunAsync(null, jct, ct => runAsync(ct), throwOnError: false);
	}

	private async Task runAsync(CancellationToken ct)
	{
		// The cutoff is captured once, so every round uses the same time; rows that expire during
		// the run wait for the next run.
		var now = timeProvider.Now;

		// With 2500 expired rows, the rounds delete 1000, 1000 and 500, and the final short round
		// ends the loop.
		int cleaned;
		do
		{
			// The subquery limits each statement to the 1000 lowest Ids among the rows that are past
			// KeepUntilUtc.
			cleaned = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""UsedOtps""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""UsedOtps"" WHERE ""KeepUntilUtc"" < {now.UtcDateTime} ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""KeepUntilUtc"" < {now.UtcDateTime}
				", ct);
		} while(!ct.IsCancellationRequested && cleaned == 1000);
	}
}
