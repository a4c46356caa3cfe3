/*
 * Deletes used nonces whose KeepUntilUtc has passed, in raw SQL batches of at most 1000 rows.
 */
using Hangfire;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using BaseJob = Melsano.Spa.Engine.Jobs.BaseJob;

namespace Melsano.TelreTo.Site.Jobs;

public class CleanupUsedNoncesJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;

	public CleanupUsedNoncesJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
	}

	[CustomDisableConcurrentExecution(timeoutInSeconds: 1)]
	public Task RunAsync(IJobCancellationToken jct) =>
		base.RunAsync(null, jct, ct => runAsync(ct), useLock: false);

	private async Task runAsync(CancellationToken ct)
	{
		// One cutoff serves the whole loop, and local time is converted with UtcDateTime before it
		// is compared with the UTC column.
		var now = DateTimeOffset.Now;
		int deleted;
		do
		{
			// The subquery already keeps only expired rows, so each pass removes the 1000 lowest
			// expired Ids. Fewer than 1000 means none remain and the loop ends, and cancellation
			// is checked between passes.
			deleted = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""UsedNonces""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""UsedNonces"" WHERE ""KeepUntilUtc"" < {now.UtcDateTime} ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""KeepUntilUtc"" < {now.UtcDateTime}
				", cancellationToken: ct);
		} while(!ct.IsCancellationRequested && deleted == 1000);
	}
}
