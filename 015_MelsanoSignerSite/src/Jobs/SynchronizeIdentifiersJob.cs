using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// A Hangfire-triggered job that synchronizes identifiers from the Users table to the Identifiers table.
/// This is a migration job that backfills the Identifiers table for legacy data.
/// Operators decide pacing through <c>SynchronizeIdentifiersBatchSize</c>.
/// </summary>
public partial class SynchronizeIdentifiersJob(
    ILoggerFactory loggerFactory,
    IExecutionLocator executionLocator,
    ILogger<SynchronizeIdentifiersJob> logger,
    AppDbContext dbContext,
    SettingService settingService,
    IOptions<AppGeneralConfig> generalConfig,
    ICombProvider combProvider,
    IOptions<IdentifierScopeConfig> identifierScopeConfig) : BaseJob(loggerFactory, executionLocator), ISynchronizeIdentifiersJob
{
    /// <summary>
    /// After this many consecutive stall batches (remaining users not shrinking as expected), the
    /// job exits with an error log instead of spinning forever.
    /// </summary>
    private const int MaxConsecutiveStalls = 3;

    /// <summary>
    /// A batch is considered "stalled" when it removed less than this fraction of what it was
    /// asked to process.
    /// </summary>
    private const double StallThresholdRatio = 0.5;

    public async Task RunAsync(IJobCancellationToken jct)
    {
        await RunAsync("SynchronizeIdentifiersJob", jct, ct => runAsync(ct), true);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // Trigger A: configuration kill-switch — operator can disable the recurring job entirely.
        if (identifierScopeConfig.Value.DisableSyncIdentifiersJob)
        {
            logger.LogInformation("SynchronizeIdentifiersJob is disabled via IdentifierScopeConfig, skipping");
            return;
        }

        // Trigger B: business kill-switch stored in the settings table.
        bool migrationEnabled = await settingService.GetValueAsync<bool>(Constants.Settings.SynchronizeIdentifiersEnabled);
        if (!migrationEnabled)
        {
            logger.LogInformation("SynchronizeIdentifiersJob is disabled via settings table in the database, skipping");
            return;
        }

        IdentifierTypes identifierType = identifierScopeConfig.Value.GetDefaultIdentifierType();
        string identifierTypeCode = identifierType.GetCode();
        // A batch size of 0 makes the first query empty, so the run ends without inserting
        // anything.
        int batchSize = generalConfig.Value.SynchronizeIdentifiersBatchSize;

        logger.LogInformation("SynchronizeIdentifiersJob launching. IdentifierType={IdentifierType}, BatchSize={BatchSize}", identifierType, batchSize);

        // Diagnostic: users whose identifier already exists as a row of another type are counted
        // separately so operators see the unresolved backlog.
        int unresolvedCount = await usersWithLegacyCorruptedScalar(identifierTypeCode).CountAsync(ct);
        if (unresolvedCount > 0)
        {
            logger.LogWarning(
                "SynchronizeIdentifiersJob is skipping {SkippedCount} users whose scalar identifier already exists as a row of another type; these are excluded from migration and need manual cleanup before the sync can complete (SIG-1869)",
                unresolvedCount);
        }

        int totalProcessed = 0;
        int consecutiveStalls = 0;
        // Baseline for the first stall comparison; each batch then compares against the count
        // taken after the previous one.
        int remainingBefore = await usersNeedingMigration(identifierTypeCode).CountAsync(ct);

        while (true)
        {
            ct.ThrowIfCancellationRequested();

            // There is no offset: each loop queries again from the lowest Id, so progress depends
            // on saved users no longer matching usersNeedingMigration, which the stall check
            // verifies.
            List<User> users = await usersNeedingMigration(identifierTypeCode)
                .OrderBy(u => u.Id)
                .Take(batchSize)
                .ToListAsync(ct);

            if (users.Count == 0)
            {
                break;
            }

            // One timestamp is used for creation and update of every row in the batch.
            DateTime nowUtc = DateTime.UtcNow;
            foreach (User user in users)
            {
                var identifier = new Identifier
                {
                    Id = combProvider.Create(),
                    Value = user.Identifier,
                    Type = identifierType,
                    UserId = user.Id,
                    CreationDateUtc = nowUtc,
                    UpdateDateUtc = nowUtc
                };
                dbContext.Identifiers.Add(identifier);
            }

            // One save per batch; if it throws, the run ends and batches saved earlier stay in
            // place.
            await dbContext.SaveChangesAsync(ct);
            // This counts rows inserted, which can exceed the actual drop in remaining users when
            // batches stall.
            totalProcessed += users.Count;

            logger.LogWarning(
                "SynchronizeIdentifiersJob synced batch of {BatchCount} users to Identifiers table. TotalProcessed={TotalProcessed}",
                users.Count, totalProcessed);

            // Stall detection: if remaining population didn't shrink by roughly the batch size,
            // we likely have rows in an unprocessable state and the loop would otherwise spin
            // forever. After MaxConsecutiveStalls of these, exit with a clear log.
            int remainingAfter = await usersNeedingMigration(identifierTypeCode).CountAsync(ct);
            int delta = remainingBefore - remainingAfter;
            // With batchSize 100 and remainingBefore 250, expectedMin is 50; with remainingBefore
            // 30 it is 15. A smaller delta counts as a stall.
            double expectedMin = Math.Min(batchSize, remainingBefore) * StallThresholdRatio;
            if (delta < expectedMin)
            {
                consecutiveStalls++;
                if (consecutiveStalls >= MaxConsecutiveStalls)
                {
                    logger.LogError(
                        "SynchronizeIdentifiersJob appears stuck. Last {StallCount} batches did not reduce remaining users as expected. Remaining={Remaining}, TotalProcessed={TotalProcessed}. "
                        + "Stopping job for this run",
                        MaxConsecutiveStalls, remainingAfter, totalProcessed);
                    break;
                }
            }
            else
            {
                // A single productive batch resets the count, so only stalls in a row stop the
                // job.
                consecutiveStalls = 0;
            }

            remainingBefore = remainingAfter;
        }

        if (totalProcessed > 0)
        {
            logger.LogWarning("SynchronizeIdentifiersJob finished with {TotalProcessed} corrections applied", totalProcessed);
        }
        else
        {
            logger.LogInformation("SynchronizeIdentifiersJob finished with no corrections needed");
        }
    }

    // The user sets the synchronization works on (written from the job's use of them): a user is
    // migrated by adding its scalar identifier as a row of the default type; users whose scalar
    // already stands as a row of another type are left out and only counted.

    /// <summary>
    /// Users with a scalar identifier and no (undeleted) identifier row of the default type, except
    /// those whose scalar is already a row of another type.
    /// </summary>
    private IQueryable<User> usersNeedingMigration(string identifierTypeCode)
        => usersWithoutDefaultTypeRow(identifierTypeCode)
            .Where(u => !u.Identifiers.Any(i => i.DeleteDateUtc == null && i.TypeCode != identifierTypeCode && i.Value == u.Identifier));

    /// <summary>
    /// Users with a scalar identifier and no identifier row of the default type whose scalar is
    /// already a row of another type: they need manual cleanup.
    /// </summary>
    private IQueryable<User> usersWithLegacyCorruptedScalar(string identifierTypeCode)
        => usersWithoutDefaultTypeRow(identifierTypeCode)
            .Where(u => u.Identifiers.Any(i => i.DeleteDateUtc == null && i.TypeCode != identifierTypeCode && i.Value == u.Identifier));

    private IQueryable<User> usersWithoutDefaultTypeRow(string identifierTypeCode)
        => dbContext.Users
            .Where(u => u.Identifier != null && u.Identifier != "")
            .Where(u => !u.Identifiers.Any(i => i.DeleteDateUtc == null && i.TypeCode == identifierTypeCode));
}
