using Hangfire;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
	/// <summary>
	/// Deletes Hangfire jobs left in the Failed state longer than the configured retention, capped
	/// per run at MaxFailedJobsToCleanupByJobRun.
	/// </summary>
	public class CleanupFailedHangfireJobsJob : BaseJob, ICleanupFailedHangfireJobsJob
	{
		private const int BatchSize = 200;
		private const int DefaultCommandTimeoutSeconds = 300;
		private readonly ILogger<CleanupFailedHangfireJobsJob> logger;
		private readonly AppDbContext dbContext;
		private readonly IOptions<AppGeneralConfig> generalConfig;

		public CleanupFailedHangfireJobsJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			ILogger<CleanupFailedHangfireJobsJob> logger,
			AppDbContext dbContext,
			IOptions<AppGeneralConfig> generalConfig)
			: base(loggerFactory, executionLocator)
		{
			this.logger = logger;
			this.dbContext = dbContext;
			this.generalConfig = generalConfig;
		}

		public async Task RunAsync(IJobCancellationToken ct) => await base.RunAsync(
			nameof(CleanupFailedHangfireJobsJob),
			ct,
			async (token) => { await runAsync(token); },
			true);

		private async Task runAsync(CancellationToken ct)
		{
			var retention = generalConfig.Value.GetFailedJobsRetention();
			var maxToDelete = generalConfig.Value.MaxFailedJobsToCleanupByJobRun;
			// The job does nothing when no retention is configured or the cap is zero or negative.
			if (retention == null || maxToDelete <= 0)
			{
				return;
			}

			var configuredTimeout = generalConfig.Value.CleanupFailedHangfireJobsCommandTimeoutSeconds;
			// A configured timeout of zero or less falls back to 300 seconds. The timeout applies
			// to each batch DELETE, not to the whole run.
			var commandTimeoutSeconds = configuredTimeout > 0 ? configuredTimeout : DefaultCommandTimeoutSeconds;
			dbContext.Database.SetCommandTimeout(TimeSpan.FromSeconds(commandTimeoutSeconds));

			// The cutoff is computed once, so every batch in this run deletes against the same
			// boundary.
			var cutoff = DateTime.UtcNow - retention.Value;
			var totalDeleted = 0;

			while (totalDeleted < maxToDelete)
			{
				ct.ThrowIfCancellationRequested();

				// The last batch is trimmed to the remaining cap. For example, a cap of 450 gives
				// batches of 200, 200 and 50. Because of READPAST, a batch of 0 can also mean the
				// remaining rows are locked by another run.
				var batchSize = Math.Min(BatchSize, maxToDelete - totalDeleted);
				var deleted = await deleteBatchAsync(batchSize, cutoff, ct);
				if (deleted == 0)
				{
					break;
				}

				totalDeleted += deleted;
			}

			logger.LogInformation("Deleted {DeletedCount} Hangfire job(s) that entered the Failed state before {Cutoff}", totalDeleted, cutoff);
		}

		// Hangfire keeps the full State transition history on each job, so we use the state's
		// CreatedAt, which records when the job entered its current state - that is when it actually failed.
		// For a Failed job, CreatedAt is the timestamp of the latest failure, so deleting any job whose
		// state was created before the cutoff removes jobs whose last recorded failure is older than it.
		// READPAST lets concurrent cleanup runs skip rows another run is already deleting.
		private Task<int> deleteBatchAsync(int batchSize, DateTime cutoff, CancellationToken ct) => dbContext.Database.ExecuteSqlInterpolatedAsync($@"
				DELETE TOP ({batchSize}) j
				FROM [HangFire].[Job] j WITH (ROWLOCK, READPAST)
				INNER JOIN [HangFire].[State] s ON s.Id = j.StateId
				WHERE j.StateName = 'Failed'
				  AND s.CreatedAt < {cutoff}", ct);
	}
}
