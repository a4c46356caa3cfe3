/*
 * Deletes event notifications older than ten monitoring intervals, up to 1000 rows per SQL
 * statement, repeating until a batch is short or the job is cancelled.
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

public class CleanupEventNotificationsJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly IOptions<AppGeneralConfig> appConfig;

	public CleanupEventNotificationsJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			IOptions<AppGeneralConfig> appConfig) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.appConfig = appConfig;
	}

	[CustomDisableConcurrentExecution(timeoutInSeconds: 1)]
	public Task RunAsync(IJobCancellationToken jct) =>
		base.RunAsync(null, jct, ct => runAsync(ct), useLock: false);

	private async Task runAsync(CancellationToken ct)
	{
		// Example: with a 1 minute EventMonitoringInterval the cutoff is 10 minutes ago.
		// DateTimeOffset.Now is converted to UTC before it is compared with DateUtc.
		var maxDate = DateTimeOffset.Now - (10 * appConfig.Value.EventMonitoringInterval);
		int deleted;
		do
		{
			// Each pass looks only at the 1000 lowest Ids and removes those older than the cutoff,
			// so the loop repeats only when all 1000 were deleted. The interpolated cutoff is sent
			// as a SQL parameter.
			deleted = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""EventNotifications""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""EventNotifications"" ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""DateUtc"" < {maxDate.UtcDateTime}
				", cancellationToken: ct);
		} while(!ct.IsCancellationRequested && deleted == 1000);
	}
}
