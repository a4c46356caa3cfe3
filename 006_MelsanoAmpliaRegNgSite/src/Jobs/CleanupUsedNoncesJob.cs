/*
 * Hangfire job that deletes UsedNonces rows whose KeepUntilUtc is earlier than the current time.
 * Each DELETE statement removes at most 1000 rows, and the job keeps looping until a batch comes
 * back short or cancellation is requested.
 */
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.Abstractions;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace Melsano.AmpliaRegNg.Site.Jobs
{
  public class CleanupUsedNoncesJob : BaseJob
  {
		private readonly EntitiesRepository entitiesRepository;
		private readonly ITimeProvider timeProvider;
		public CleanupUsedNoncesJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			ITimeProvider timeProvider) : base(loggerFactory, executionLocator)
		{
			this.entitiesRepository = entitiesRepository;
			this.timeProvider = timeProvider;
		}

    [DisableConcurrentExecution(1)]
    public Task RunAsync(IJobCancellationToken jct) 
    {
      return base.RunAsync(batchId: null, jct, ct => runAsync(ct), traceCheckpoints: false);
    }
    private async Task runAsync(CancellationToken ct)
    {
			var now = this.timeProvider.Now;

      int rowsAffected = 0;	
      do
      {
				// The subquery picks up to 1000 expired ids in Id order. The loop repeats only
				// while a full 1000 rows were deleted, so a smaller count means no expired rows
				// remain. The interpolated values become SQL parameters.
				rowsAffected = await entitiesRepository.Context.Database.ExecuteSqlInterpolatedAsync($@"
					DELETE FROM ""UsedNonces""
					WHERE
						""Id"" in (SELECT ""Id"" FROM ""UsedNonces"" WHERE ""KeepUntilUtc"" < {now.UtcDateTime} ORDER BY ""Id"" OFFSET 0 ROWS FETCH FIRST 1000 ROWS ONLY)
						AND ""KeepUntilUtc"" < {now.UtcDateTime}
				", ct);
			} while (!ct.IsCancellationRequested && rowsAffected == 1000);
    }
  }
}
