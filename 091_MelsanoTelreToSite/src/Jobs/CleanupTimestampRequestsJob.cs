/*
 * Deletes timestamp requests older than the configured retention period in raw SQL batches of up
 * to 1000, but only when history cleanup is enabled in TimestampOptions.
 */
using Hangfire;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using BaseJob = Melsano.Spa.Engine.Jobs.BaseJob;

namespace Melsano.TelreTo.Site.Jobs;

public class CleanupTimestampRequestsJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly IOptions<TimestampOptions> timestampOptions;

	public CleanupTimestampRequestsJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			IOptions<TimestampOptions> timestampOptions) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.timestampOptions = timestampOptions;
		this.entitiesRepository = entitiesRepository;
	}

	[CustomDisableConcurrentExecution(timeoutInSeconds: 1)]
	public Task RunAsync(IJobCancellationToken jct) =>
		base.RunAsync(null, jct, ct => runAsync(ct), useLock: false);

	private async Task runAsync(CancellationToken ct)
	{
		// The option is read again at run time, so a run that starts while cleanup is disabled
		// logs a warning and deletes nothing.
		if(!timestampOptions.Value.HistoryCleanupEnabled)
		{
			Logger.LogWarning("Aborting job since history cleanup is disabled");
			return;
		}

		// Example: a 90 day HistoryRetentionPeriod removes rows whose DateUtc is more than 90 days
		// before this run.
		var dateLimit = DateTimeOffset.Now - timestampOptions.Value.HistoryRetentionPeriod;

		int deleted;
		do
		{
			// Each pass applies the date filter only within the 1000 lowest Ids, so the loop
			// continues only after a full batch of 1000 deletions.
			deleted = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""TimestampRequests""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""TimestampRequests"" ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
					AND ""DateUtc"" < {dateLimit.UtcDateTime}
				", cancellationToken: ct);
		} while(!ct.IsCancellationRequested && deleted == 1000);
	}
}
