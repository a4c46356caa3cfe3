/*
 * Copies each user's scalar identifier into the identifier table, one batch at a time, until the
 * migration query returns no more users. The public entry point hands the work to the base job
 * runner, which calls the private loop with a cancellation token. The loop first checks two
 * switches, one in configuration and one in the database settings, then warns about users left out
 * of migration. It then repeats: fetch a batch ordered by user Id, add one identifier row per
 * user, save, and re-count what remains. The re-count drives stall detection, which ends the run
 * after three weak batches in a row.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.Signer.Site.Jobs
{
    /// <summary>
    /// Processes a configured number of users in each iteration.
    /// Each iteration copies the users scalar identifier to the identifier collection (while not present).
    /// The idea is to make the job idempotent and safe against millions existing identifiers.
    /// </summary>
    public partial class SynchronizeIdentifiersJob : BaseJob, ISynchronizeIdentifiersJob
    {
        /// <summary>
        /// Number of back-to-back batches below the progress threshold that ends the current run;
        /// any batch that meets the threshold resets the counter to zero.
        /// </summary>
        private const int MaxConsecutiveStalls = 3;
        private const double StallThresholdRatio = 0.5; // at least 50% of expected progress per batch

        private readonly ILogger<SynchronizeIdentifiersJob> logger;
        private readonly AppDbContext dbContext;
        private readonly SettingService settingService;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly ICombProvider combProvider;
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;

        public SynchronizeIdentifiersJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            ILogger<SynchronizeIdentifiersJob> logger,
            AppDbContext dbContext,
            SettingService settingService,
            IOptions<AppGeneralConfig> generalConfig,
            ICombProvider combProvider,
            IOptions<IdentifierScopeConfig> identifierScopeConfig) : base(loggerFactory, executionLocator)
        {
            this.logger = logger;
            this.dbContext = dbContext;
            this.settingService = settingService;
            this.generalConfig = generalConfig;
            this.combProvider = combProvider;
            this.identifierScopeConfig = identifierScopeConfig;
        }

        public async Task RunAsync(IJobCancellationToken jct)
        {
            // The name passed here labels the run in the base runner, and the private loop
            // receives a CancellationToken supplied by that runner.
            await base.RunAsync(nameof(SynchronizeIdentifiersJob), jct, runAsync);
        }

        private async Task runAsync(CancellationToken ct)
        {
            // The configuration switch is checked first, so a disabled config skips the job before
            // the settings table is read.
            if (identifierScopeConfig.Value.DisableSyncIdentifiersJob)
            {
                logger.LogInformation("SynchronizeIdentifiersJob is disabled via IdentifierScopeConfig, skipping");
                return;
            }

            bool isJobDisabledViaSettings = await settingService.GetValueAsync<bool>(Constants.Settings.SynchronizeIdentifiersEnabled);
            // The stored setting works as an enable flag: the job continues only when the value is
            // true, and false skips the run.
            if (!isJobDisabledViaSettings)
            {
                logger.LogInformation("SynchronizeIdentifiersJob is disabled via settings table in the database, skipping");
                return;
            }

            IdentifierTypes identifierType = identifierScopeConfig.Value.GetDefaultIdentifierType();
            string identifierTypeCode = identifierType.GetCode();
            int batchSize = generalConfig.Value.SynchronizeIdentifiersBatchSize;

            logger.LogInformation("SynchronizeIdentifiersJob launching. IdentifierType={IdentifierType}, BatchSize={BatchSize}", identifierType, batchSize);

            // corrupted users will be overlooked since we are only selecting users that lack an identifier
            // of the default type, so we want to make sure we inform about those cases.
            int corruptedCount = await usersWithLegacyCorruptedScalar(identifierTypeCode).CountAsync(ct);
            if (corruptedCount > 0)
                logger.LogWarning("SynchronizeIdentifiersJob is skipping {SkippedCount} users whose scalar identifier already exists as a row of another type; these are excluded from migration and need manual cleanup before the sync can complete (SIG-1869)",
                    corruptedCount);

            int totalProcessed = 0;
            int consecutiveStalls = 0;
            // Baseline for the first stall comparison; each iteration replaces it with the count
            // taken after its own save.
            int remainingBefore = await usersNeedingMigration(identifierTypeCode).CountAsync(ct);

            while (true)
            {
                // Checked at the top of each batch; the queries and the save below also receive
                // the token.
                ct.ThrowIfCancellationRequested();

                // Ordering by Id before Take keeps batch selection deterministic, and because
                // saved users should drop out of this query, each iteration takes the first
                // batchSize rows again instead of paging with an offset.
                List<User> users = await usersNeedingMigration(identifierTypeCode)
                    .OrderBy(u => u.Id)
                    .Take(batchSize)
                    .ToListAsync(ct);

                // All done, we are in synch
                if (users.Count == 0)
                    break;

                // One timestamp per batch, so creation and update dates match on every row added
                // in it.
                DateTime now = DateTime.UtcNow;
                foreach (User user in users)
                {
                    // Rows are only tracked here and written together by the single
                    // SaveChangesAsync below, one save per batch; each Id comes from the comb
                    // provider.
                    dbContext.Identifiers.Add(new Entities.Identifier
                    {
                        Id = combProvider.Create(),
                        Value = user.Identifier,
                        Type = identifierType,
                        UserId = user.Id,
                        CreationDateUtc = now,
                        UpdateDateUtc = now
                    });
                }
                await dbContext.SaveChangesAsync(ct);

                totalProcessed += users.Count;
                logger.LogWarning("SynchronizeIdentifiersJob synced batch of {BatchCount} users to Identifiers table. TotalProcessed={TotalProcessed}",
                    users.Count, totalProcessed);

                // detect if we're failing to progress, every batch we insert new identifiers and therefore
                // remove users from the list of those needing migration, so if the count doesn't go down then
                // we are choking on something
                int remainingAfter = await usersNeedingMigration(identifierTypeCode).CountAsync(ct);
                int actuallyReduced = remainingBefore - remainingAfter;
                // Example: batchSize 1000 with 5000 remaining gives a threshold of 500, so a batch
                // that cuts the count by only 300 is a stall; with 200 remaining the threshold
                // drops to 100, so a final short batch is not judged against the full batch size.
                if (actuallyReduced < Math.Min(batchSize, remainingBefore) * StallThresholdRatio)
                {
                    consecutiveStalls++;
                    // Three stalls in a row end this run only; rows already saved stay, and a
                    // later run starts again from whatever the query still returns.
                    if (consecutiveStalls >= MaxConsecutiveStalls)
                    {
                        logger.LogError("SynchronizeIdentifiersJob appears stuck. Last {StallCount} batches did not reduce remaining users as expected. Remaining={Remaining}, TotalProcessed={TotalProcessed}. Stopping job for this run",
                            MaxConsecutiveStalls, remainingAfter, totalProcessed);
                        break;
                    }
                }
                else
                    consecutiveStalls = 0;
                remainingBefore = remainingAfter;
            }

            // totalProcessed counts users in saved batches, not the drop in the remaining count,
            // so it can exceed the real reduction when batches stall.
            if (totalProcessed > 0)
                logger.LogWarning("SynchronizeIdentifiersJob finished with {TotalProcessed} corrections applied", totalProcessed);
            else
                logger.LogInformation("SynchronizeIdentifiersJob finished with no corrections needed");
        }
    }
}
