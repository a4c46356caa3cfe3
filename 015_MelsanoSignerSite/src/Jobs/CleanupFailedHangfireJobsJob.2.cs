/*
 * Deletes Hangfire jobs that have sat in the Failed state longer than a configured retention,
 * working directly on the Hangfire SQL tables. runAsync reads the retention, a per-run deletion
 * cap and a command timeout from AppGeneralConfig. It then calls deleteBatchAsync repeatedly until
 * the cap is reached or a batch deletes nothing, and logs the total.
 */
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
    public class CleanupFailedHangfireJobsJob : BaseJob, ICleanupFailedHangfireJobsJob
    {
        /// <summary>
        /// Upper bound on rows per DELETE statement, so each statement stays short.
        /// </summary>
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

        public async Task RunAsync(IJobCancellationToken ct)
        {
            await RunAsync(
                nameof(CleanupFailedHangfireJobsJob),
                ct,
                token => runAsync(token),
                true);
        }

        private async Task runAsync(CancellationToken ct)
        {
            var retention = generalConfig.Value.GetFailedJobsRetention();
            var maxToDelete = generalConfig.Value.MaxFailedJobsToCleanupByJobRun;
            // A null retention or a cap of zero or less ends the run here, with no delete and no
            // log line.
            if (retention is null || maxToDelete <= 0)
            {
                return;
            }

            var configuredTimeout = generalConfig.Value.CleanupFailedHangfireJobsCommandTimeoutSeconds;
            // A configured value of zero or less falls back to 300 seconds. The timeout applies to
            // later commands run through this DbContext.
            var effectiveTimeout = configuredTimeout > 0 ? configuredTimeout : DefaultCommandTimeoutSeconds;
            dbContext.Database.SetCommandTimeout(TimeSpan.FromSeconds(effectiveTimeout));

            var cutoff = DateTime.UtcNow - retention.Value;
            var totalDeleted = 0;

            while (totalDeleted < maxToDelete)
            {
                ct.ThrowIfCancellationRequested();
                // Each batch asks for no more than what remains of the cap. With a cap of 450, the
                // batches request 200, 200 and 50, and the loop ends when totalDeleted reaches
                // 450.
                var batchSize = Math.Min(BatchSize, maxToDelete - totalDeleted);
                var deleted = await deleteBatchAsync(batchSize, cutoff, ct);
                // A short batch does not end the loop; only a batch that deletes zero rows ends it
                // before the cap.
                if (deleted == 0)
                {
                    break;
                }

                totalDeleted += deleted;
            }

            logger.LogInformation(
                "Deleted {DeletedCount} Hangfire job(s) that entered the Failed state before {Cutoff}",
                totalDeleted,
                cutoff);
        }

        private Task<int> deleteBatchAsync(int batchSize, DateTime cutoff, CancellationToken ct)
        {
            // ExecuteSqlInterpolatedAsync sends batchSize and cutoff as SQL parameters. A job's
            // age is taken from the CreatedAt of its current state row, and READPAST skips rows
            // locked by other sessions, so those jobs are left for a later run.
            return dbContext.Database.ExecuteSqlInterpolatedAsync($@"
				DELETE TOP ({batchSize}) j
				FROM [HangFire].[Job] j WITH (ROWLOCK, READPAST)
				INNER JOIN [HangFire].[State] s ON s.Id = j.StateId
				WHERE j.StateName = 'Failed'
				  AND s.CreatedAt < {cutoff}", ct);
        }
    }
}
