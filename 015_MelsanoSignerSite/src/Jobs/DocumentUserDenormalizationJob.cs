/*
 * Copies each document's StatusCode and UpdateDateUtc onto its DocumentUsers rows, records
 * completion in a global setting, and adds a covering index for listing a user's documents by
 * status and date. The three steps run in that order inside BaseJob.RunAsync. A backfill failure
 * is rethrown, so the flag is not set and the index is not built in that run. Every step can be
 * run again: the backfill touches only stale rows, the setting is upserted, and the index is
 * created only if sys.indexes lacks it.
 */
using Hangfire;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class DocumentUserDenormalizationJob : BaseJob, IDocumentUserDenormalizationJob
{
    private readonly ILogger<DocumentUserDenormalizationJob> _logger;
    private readonly AppDbContext _db;
    private readonly ITimeService _timeService;
    private const int BatchSize = 5000;
    private const string IndexName = "IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc";

    /// <summary>
    /// Format placeholders: {0} is the index name and {1} is ON or OFF for the ONLINE option. Only
    /// constant values are substituted.
    /// </summary>
    private const string CreateIndexSqlTemplate = """
        CREATE INDEX [{0}] ON [DocumentUsers] ([UserId] ASC, [DocumentStatusCode] ASC, [DocumentUpdateDateUtc] DESC)
        INCLUDE ([DocumentId], [IsPending], [SignerId], [ApproverId], [SignRuleId], [ApproverRuleId])
        WITH (ONLINE = {1}, FILLFACTOR = 80, SORT_IN_TEMPDB = ON)
        """;

    public DocumentUserDenormalizationJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ILogger<DocumentUserDenormalizationJob> logger,
        AppDbContext db,
        ITimeService timeService
    ) : base(loggerFactory, executionLocator)
    {
        _logger = logger;
        _db = db;
        _timeService = timeService;
    }

    private static bool isOnlineEligible(int engineEdition)
    {
        // Returns true only for engine edition values 3, 5, 6, 8 and 9. Any other value, including
        // one the server may add later, selects the offline build.
        return engineEdition is 3 or 5 or 6 or 8 or 9;
    }

    public async Task RunAsync(IJobCancellationToken jct)
    {
        await base.RunAsync("DocumentUserDenormalizationJob", jct, runAsync, true);
    }

    private async Task runAsync(CancellationToken ct)
    {
        await backfillAsync(ct);
        // Flag flip is independent of index create: a failed long-running build would
        // otherwise keep the flag cleared and keep the hot path on fallback mode.
        await markBackfillCompletedAsync(ct);
        await createListIndexIfMissingAsync(ct);
    }

    private async Task backfillAsync(CancellationToken ct)
    {
        int totalUpdated = 0;
        try
        {
            int updated;
            do
            {
                // Keep each batch small so the UPDATE transaction takes only a few locks and completes
                // in milliseconds rather than scanning the entire DocumentUsers table at once.
                // ROWLOCK hint directs SQL Server toward row-level (not page-level) locks,
                // reducing contention for other concurrent sessions accessing adjacent rows.
                updated = await _db.Database.ExecuteSqlAsync($"""
                    UPDATE TOP({BatchSize}) du WITH (ROWLOCK)
                    SET du.[DocumentStatusCode]    = d.[StatusCode],
                        du.[DocumentUpdateDateUtc] = d.[UpdateDateUtc]
                    FROM [DocumentUsers] du WITH (ROWLOCK)
                    INNER JOIN [Documents] d ON d.[Id] = du.[DocumentId]
                    WHERE du.[DocumentStatusCode]    IS NULL
                       OR du.[DocumentUpdateDateUtc] IS NULL
                       OR du.[DocumentStatusCode]    != d.[StatusCode]
                       OR du.[DocumentUpdateDateUtc] != d.[UpdateDateUtc]
                    """, ct);
                totalUpdated += updated;

                if (updated > 0)
                {
                    _logger.LogInformation(
                        "Backfill DocumentUser denormalization: {BatchUpdated} rows updated (total: {TotalUpdated})",
                        updated, totalUpdated);
                }
            }
            while (updated == BatchSize);

            _logger.LogInformation(
                "Backfill DocumentUser denormalization complete. Total rows updated: {TotalUpdated}",
                totalUpdated);
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "DocumentUser denormalization backfill failed after updating {TotalUpdated} rows. " +
                "Rows with NULL or stale DocumentStatusCode/DocumentUpdateDateUtc remain.",
                totalUpdated);
            // Rethrowing makes runAsync stop before the completion flag is set.
            throw;
        }
    }

    private async Task markBackfillCompletedAsync(CancellationToken ct)
    {
        var settingKey = Constants.Settings.DocumentUserDenormalizationCompleted.Key;

        // Only the global row is used, meaning one with no AgentId and no SubscriptionId. Agent-
        // or subscription-scoped rows with the same key are ignored.
        var settingToUpdate = await _db.Settings
            .FirstOrDefaultAsync(s => s.Key == settingKey && s.AgentId == null && s.SubscriptionId == null, ct);

        // If the row is missing it is inserted as true. If it exists it is set to true. A row
        // already true is left unchanged, so repeated runs add no duplicate rows.
        if (settingToUpdate == null)
        {
            _db.Settings.Add(new Setting
            {
                Id = Guid.NewGuid(),
                Key = settingKey,
                Value = bool.TrueString
            });
        }
        else if (settingToUpdate.Value != bool.TrueString)
        {
            settingToUpdate.Value = bool.TrueString;
        }

        await _db.SaveChangesAsync(ct);
    }

    // Server-side non-clustered index over (UserId, DocumentStatusCode, DocumentUpdateDateUtc).
    //
    // An ONLINE build is only attempted on engine editions that support it; if it still fails,
    // the fallback below tries again with ONLINE = OFF.
    //
    // SERVERPROPERTY('EngineEdition') is read via a round-trip rather than hardcoded, so the same
    // job works across Azure and on-prem SQL Server versions.
    private async Task createListIndexIfMissingAsync(CancellationToken ct)
    {
        // An existing index with this name on DocumentUsers causes a return before any DDL runs,
        // whatever its columns are.
        bool alreadyExists = await indexExistsAsync(ct);

        if (alreadyExists)
        {
            _logger.LogInformation(
                "{IndexName} already exists on DocumentUsers; skipping creation.",
                IndexName);
            return;
        }

        var engineEditionRows = await _db.Database
            .SqlQueryRaw<int>("SELECT CAST(SERVERPROPERTY('EngineEdition') AS int) AS Value")
            .ToListAsync(ct);

        // SERVERPROPERTY returns a single row, so the first element is the edition.
        int engineEdition = engineEditionRows[0];
        bool onlineEligible = isOnlineEligible(engineEdition);

        _logger.LogInformation(
            "Creating {IndexName} on DocumentUsers. EngineEdition: {EngineEdition}, attempting ONLINE build: {OnlineEligible}",
            IndexName, engineEdition, onlineEligible);

        // Index builds against large tables can take long; raise the command timeout for this context.
        _db.Database.SetCommandTimeout(TimeSpan.FromHours(2));

        var started = _timeService.GetUtcNow();
        try
        {
            if (onlineEligible)
            {
                try
                {
                    // CREATE INDEX is raw SQL built with string.Format. The placeholders hold only
                    // the constant name and ON/OFF, never user input.
                    await _db.Database.ExecuteSqlRawAsync(
                        string.Format(CreateIndexSqlTemplate, IndexName, "ON"), ct);
                }
                catch (SqlException e)
                {
                    _logger.LogWarning(e,
                        "ONLINE index build for {IndexName} failed even though EngineEdition {EngineEdition} looked eligible; falling back to an offline build.",
                        IndexName, engineEdition);

                    // Only a SqlException from the online attempt triggers this retry. Any other
                    // exception goes to the outer catch.
                    await _db.Database.ExecuteSqlRawAsync(
                        string.Format(CreateIndexSqlTemplate, IndexName, "OFF"), ct);
                }
            }
            else
            {
                await _db.Database.ExecuteSqlRawAsync(
                    string.Format(CreateIndexSqlTemplate, IndexName, "OFF"), ct);
            }

            // The elapsed time includes a failed online attempt when the fallback ran.
            var elapsed = _timeService.GetUtcNow() - started;
            _logger.LogInformation(
                "{IndexName} created successfully in {ElapsedSeconds}s.",
                IndexName, elapsed.TotalSeconds);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to create {IndexName} on DocumentUsers.", IndexName);
            // Rethrown after logging, so the job itself is marked failed.
            throw;
        }
    }

    private Task<bool> indexExistsAsync(CancellationToken ct)
    {
        // The {0} placeholder is sent as a SQL parameter. AnyAsync is true when at least one
        // matching index row is returned.
        return _db.Database
            .SqlQueryRaw<int>(
                "SELECT CAST(1 AS int) AS Value FROM sys.indexes WHERE name = {0} AND object_id = OBJECT_ID('DocumentUsers')",
                IndexName)
            .AnyAsync(ct);
    }
}
