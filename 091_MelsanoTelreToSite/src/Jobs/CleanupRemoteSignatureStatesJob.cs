/*
 * Deletes remote signature states whose KeepUntilUtc has passed, using raw SQL batches until a
 * batch is short or the job is cancelled.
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

public class CleanupRemoteSignatureStatesJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;

	public CleanupRemoteSignatureStatesJob(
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
		// The cutoff is taken once, so every pass uses the same moment and rows that expire during
		// the loop wait for the next scheduled run.
		var now = DateTimeOffset.Now;
		int deleted;
		do
		{
			// The delete works in batches of at most 1000 lowest expired Ids. The loop continues only
			// after a batch removed exactly 1000 rows.
			deleted = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""RemoteSignatureStates""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""RemoteSignatureStates"" WHERE ""KeepUntilUtc"" < {now.UtcDateTime} ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""KeepUntilUtc"" < {now.UtcDateTime}
				", cancellationToken: ct);
		} while(!ct.IsCancellationRequested && deleted == 1000);
	}
}
