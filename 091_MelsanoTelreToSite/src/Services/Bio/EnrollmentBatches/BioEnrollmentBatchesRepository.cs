using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using System.Diagnostics.CodeAnalysis;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;


namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public class BioEnrollmentBatchesRepository
{
    private AppDbContext dbContext;
    private ModelConverter modelConverter;
    private ILogger<BioEnrollmentBatchesRepository> logger;

    public BioEnrollmentBatchesRepository(AppDbContext dbContext, ModelConverter mc, ILogger<BioEnrollmentBatchesRepository> logger)
    {
        this.dbContext = dbContext;
        this.modelConverter = mc;
        this.logger = logger;
    }

    public async Task AddAsync(BioEnrollmentBatch entity)
    {
        await dbContext.BioEnrollmentBatches.AddAsync(entity);
    }

    public async Task<BioEnrollmentBatch?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        return await dbContext.BioEnrollmentBatches.FirstOrDefaultAsync(bbe => bbe.Id == id, ct);
    }

    /// <summary>
    /// The codes are materialized into a list so that Contains is translated to an SQL IN. An empty
    /// 'from' yields an empty list, and then no row matches.
    /// </summary>
    private static List<string?> toCodes<T>(IEnumerable<T> values) where T : struct, Enum => values.Select(EnumEncoding.GetCode<T>).ToList();

    /// <summary>
    /// Conditionally writes a batch's state code, end date, abort reason, consecutive run failures and
    /// last pause time. The update only applies while the batch is still on the same run generation and
    /// in one of the <paramref name="from"/> states.
    /// Throws on the database error; returns the number of affected rows: 1 on success and zero
    /// when the batch is not in one of the expected states.
    /// </summary>
    public Task<int> TryWriteStateAsync(BioEnrollmentBatch batch, IEnumerable<BioEnrollmentBatchStates> from, CancellationToken ct = default)
    {
        // The batch fields are copied into locals so the expression captures fixed values instead
        // of reading the entity while the query is translated. ExecuteUpdate goes straight to the
        // database and does not refresh the tracked entity.
        var fromCodes = toCodes(from);
        var runGeneration = batch.RunGeneration;
        var stateCode = batch.StateCode;
        var dateEnded = batch.DateEndedUtc;
        var abortReasonCode = batch.AbortReasonCode;
        var runFailures = batch.ConsecutiveRunFailures;
        var lastPaused = batch.LastPausedUtc;
        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batch.Id && b.RunGeneration == runGeneration && fromCodes.Contains(b.StateCode))
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StateCode, stateCode)
                .SetProperty(b => b.DateEndedUtc, dateEnded)
                .SetProperty(b => b.AbortReasonCode, abortReasonCode)
                .SetProperty(b => b.ConsecutiveRunFailures, runFailures)
                .SetProperty(b => b.LastPausedUtc, lastPaused),
                ct);
    }

    /// <summary>
    /// Suspends a batch: sets the state to Suspended and bumps the run generation (so the job that is
    /// observing the old generation stands down). Restricted to the given <paramref name="from"/> states.
    /// Throws on the database error; returns the number of affected rows: 1 on success and zero when
    /// the batch is not in one of the expected states.
    /// </summary>
    /// <param name="runGeneration">When given, the guard also requires the batch to still be on
    /// that generation. When null, any generation is accepted.</param>
    public Task<int> TrySuspendAsync(Guid batchId, IEnumerable<BioEnrollmentBatchStates> from, int? runGeneration = null)
    {
        var fromCodes = toCodes(from);
        var suspended = EnumEncoding.GetCode(BioEnrollmentBatchStates.Suspended)!;
        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && fromCodes.Contains(b.StateCode) && (runGeneration == null || b.RunGeneration == runGeneration))
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StateCode, suspended)
                .SetProperty(b => b.RunGeneration, b => b.RunGeneration + 1));
    }

    /// <summary>
    /// Resumes a batch into the <paramref name="to"/> state. Bumps the run generation and clears the
    /// consecutive-failure counter, the last pause time and the end date. Throws on the database
    /// error; returns the number of affected rows: 1 on success and zero when the batch is not in
    /// one of the expected states.
    /// 
    /// A Suspended batch can always be resumed; a Completed batch only when it has entries whose
    /// failure is the transient-error retries exhaustion.
    /// </summary>
    public Task<int> TryResumeAsync(Guid batchId, BioEnrollmentBatchStates to)
    {
        var suspended = EnumEncoding.GetCode(BioEnrollmentBatchStates.Suspended)!;
        var completed = EnumEncoding.GetCode(BioEnrollmentBatchStates.Completed)!;
        var toCode = EnumEncoding.GetCode(to)!;

        // This is composed into the WHERE clause below. The existence check for exhausted entries
        // and the state change then run as one statement, so there is no separate read that the
        // update could race.
        var exhaustedEntries = exhaustedEntriesQuery(batchId);

        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && (b.StateCode == suspended || (b.StateCode == completed && exhaustedEntries.Any())))
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StateCode, toCode)
                .SetProperty(b => b.ConsecutiveRunFailures, 0)
                .SetProperty(b => b.LastPausedUtc, default(DateTime))                
                .SetProperty(b => b.DateEndedUtc, default(DateTime))
                .SetProperty(b => b.RunGeneration, b => b.RunGeneration + 1));
    }

    /// <summary>
    /// Aborts a batch. Restricted to the given <paramref name="from"/> states. Sets the abort reason
    /// and end date and always bumps the run generation. Throws on the database error; returns the
    /// number of affected rows: 1 on success and zero when the batch is not in one of the expected
    /// states.
    /// </summary>
    public Task<int> TryAbortAsync(Guid batchId, IEnumerable<BioEnrollmentBatchStates> from, BioEnrollmentBatchAbortReasons reason, DateTimeOffset dateEnded)
    {
        var fromCodes = toCodes(from);
        var aborted = EnumEncoding.GetCode(BioEnrollmentBatchStates.Aborted)!;
        var reasonCode = EnumEncoding.GetCode(reason)!;
        var dateEndedUtc = dateEnded.UtcDateTime;
        // There is no generation guard here. Any matching state is aborted, whichever run
        // currently owns the batch.
        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && fromCodes.Contains(b.StateCode))
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StateCode, aborted)
                .SetProperty(b => b.AbortReasonCode, reasonCode)
                .SetProperty(b => b.DateEndedUtc, dateEndedUtc)
                .SetProperty(b => b.RunGeneration, b => b.RunGeneration + 1));
    }

    /// <summary>
    /// Suspends a batch after a job failure: moves it from Enqueued, Verifying, Loading or Processing
    /// to Suspended, stamps the pause time and bumps the run generation, provided it is still on
    /// <paramref name="runGeneration"/>.
    /// </summary>
    /// <returns>True when the batch was suspended; <paramref name="subscriptionId"/> then holds the
    /// batch's subscription, otherwise an empty id.</returns>
    public bool TrySuspendAfterJobFailure(Guid batchId, int runGeneration, DateTimeOffset now, out Guid subscriptionId)
    {
        var fromCodes = toCodes([BioEnrollmentBatchStates.Enqueued, BioEnrollmentBatchStates.Verifying,
            BioEnrollmentBatchStates.Loading, BioEnrollmentBatchStates.Processing]);
        var suspended = EnumEncoding.GetCode(BioEnrollmentBatchStates.Suspended)!;
        var nowUtc = now.UtcDateTime;

        var rows = dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && b.RunGeneration == runGeneration && fromCodes.Contains(b.StateCode))
            .ExecuteUpdate(setters => setters
                .SetProperty(b => b.StateCode, suspended)
                .SetProperty(b => b.LastPausedUtc, nowUtc)
                .SetProperty(b => b.RunGeneration, b => b.RunGeneration + 1));

        // The subscription is read only after a successful guarded update, so a zero row count
        // never costs a second query. The read comes after the generation bump, so it reflects the
        // row as this call left it.
        var takenOverBySubscriptionId = rows != 1
            ? (Guid?)null
            : dbContext.BioEnrollmentBatches
                .AsNoTracking()
                .Where(b => b.Id == batchId)
                .Select(b => b.SubscriptionId)
                .First();

        subscriptionId = takenOverBySubscriptionId ?? Guid.Empty;

        return rows == 1;
    }

    /// <summary>
    /// Marks an import as done: writes the batch's state, abort reason, end date, blob name, digests
    /// and length, and clears the source blob name, folder and upload ticket. Conditional on the batch
    /// still being Verifying on the same run generation. Returns the affected row count: 1 on success,
    /// 0 when the batch moved on meanwhile; throws on a database error.
    /// </summary>
    public Task<int> TryCompleteImportAsync(BioEnrollmentBatch batch)
    {
        var verifying = EnumEncoding.GetCode(BioEnrollmentBatchStates.Verifying)!;
        var batchId = batch.Id;
        var runGeneration = batch.RunGeneration;
        var (stateCode, abortReasonCode, dateEnded) = (batch.StateCode, batch.AbortReasonCode, batch.DateEndedUtc);
        var (blobName, digest, encryptedDigest, length) = (batch.BlobName, batch.FileDigest, batch.EncryptedFileDigest, batch.FileLength);
        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && b.StateCode == verifying && b.RunGeneration == runGeneration)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.StateCode, stateCode)
                .SetProperty(b => b.AbortReasonCode, abortReasonCode)
                .SetProperty(b => b.DateEndedUtc, dateEnded)
                .SetProperty(b => b.BlobName, blobName)
                .SetProperty(b => b.FileDigest, digest)
                .SetProperty(b => b.EncryptedFileDigest, encryptedDigest)
                .SetProperty(b => b.FileLength, length)
                .SetProperty(b => b.SourceBlobName, _ => null)
                .SetProperty(b => b.SourceBlobFolder, _ => null)
                .SetProperty(b => b.SourceUploadTicket, _ => null));
    }

    /// <summary>
    /// Marks a load run as alive right now: stamps the last-run activity and resets the
    /// consecutive orphan sweeps counter. Returns the affected rows: 1 on success, 0 when the
    /// batch does not exist.
    /// </summary>
    public Task<int> TouchRunActivityAsync(Guid batchId, DateTimeOffset now)
    {
        var nowUtc = now.UtcDateTime;
        // This update has no state or generation guard, so it returns 1 for any existing batch,
        // whatever its state.
        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(b => b.LastRunActivityUtc, nowUtc)
                .SetProperty(b => b.ConsecutiveOrphanSweeps, 0));
    }

    /// <summary>
    /// Increments the ConsecutiveOrphanSweeps counter only when the batch is in the expected state
    /// and on the expected run generation.
    /// </summary>
    public Task<int> TryCountOrphanSweepAsync(Guid batchId, BioEnrollmentBatchStates state, int runGeneration)
    {
        // The code is compared directly, without the null-forgiving form used elsewhere. A state
        // without a code would compare against null.
        var stateCode = EnumEncoding.GetCode(state);

        return dbContext.BioEnrollmentBatches
            .Where(b => b.Id == batchId && b.StateCode == stateCode && b.RunGeneration == runGeneration)
            .ExecuteUpdateAsync(setters => setters.SetProperty(b => b.ConsecutiveOrphanSweeps, b => b.ConsecutiveOrphanSweeps + 1));
    }

    public async Task<int> EndOpenSessionsAsync(
        IReadOnlyCollection<Guid> sessionIds, DateTimeOffset now, CancellationToken ct = default)
    {
        var nowUtc = now.UtcDateTime;
        var reason = EnumEncoding.GetCode(Melsano.TelreTo.Api.BioSessionAbortReasons.BulkSessionAbortReason)!;

        var sessionsUpdated = await dbContext.BioSessions
            .Where(s => sessionIds.Contains(s.Id) && s.DateEndedUtc == default)
            .ExecuteUpdateAsync(
                setters => setters
                    .SetProperty(s => s.DateEndedUtc, nowUtc)
                    .SetProperty(s => s.AbortReasonCode, reason),
                    ct);

        // Zero is an expected outcome here, not an error, so it is only logged at debug level.
        if (sessionsUpdated == 0)
        {
            this.logger.LogDebug("None of the {Count} enrollment sessions was still open", sessionIds.Count);
        }    

        return sessionsUpdated;
    }

    /// <summary>
    /// The run-generation of the batch. Throws when the batch is gone.
    /// </summary>
    public Task<int> GetRunGenerationAsync(Guid batchId)
    {
        // FirstAsync throws InvalidOperationException when no row matches. Callers that need a
        // missing batch to be tolerated must catch it.
        return dbContext.BioEnrollmentBatches
            .AsNoTracking()
            .Where(b => b.Id == batchId)
            .Select(b => b.RunGeneration)
            .FirstAsync();
    }

    /// <summary>
    /// Counts the entries whose failure is the transient-error retries exhaustion.
    /// </summary>
    public Task<int> CountExhaustedEntriesAsync(Guid batchId)
    {
        return exhaustedEntriesQuery(batchId).CountAsync();
    }

    /// <summary>
    /// The failures of the batch's entries whose code is the transient-error retries exhaustion
    /// ('ReopenExhaustedEntriesAsync' retries exactly what this finds).
    /// </summary>
    private IQueryable<BioEnrollmentBatchEntryFailure> exhaustedEntriesQuery(Guid batchId)
    {
        var exhausted = EnumEncoding.GetCode(BioEnrollmentBatchEntryFailures.TransientErrorRetriesExhausted)!;
        // The entries are matched through a subquery on the batch's entry ids, because the failure
        // rows are keyed by entry and not by batch.
        var batchEntryIds = dbContext.BioEnrollmentBatchEntries
            .Where(e => e.BatchId == batchId)
            .Select(e => e.Id);
        return dbContext.BioEnrollmentBatchEntriesFailures.Where(f => f.FailureCode == exhausted && batchEntryIds.Contains(f.EntryId));
    }

    /// <summary>
    /// Reopens exactly the entries the transient-error retries exhaustion failure marks (attempts
    /// zeroed, next attempt and processing date cleared, enrollment unlinked) and deletes those
    /// failures. Returns the number of reopened entries.
    /// </summary>
    public async Task<int> ReopenExhaustedEntriesAsync(Guid batchId)
    {
        // This stays an IQueryable, so it becomes a subquery inside the UPDATE statement and no
        // ids are loaded into memory.
        var exhaustedIds = exhaustedEntriesQuery(batchId).Select(f => f.EntryId);

        var entriesToReopen = dbContext.BioEnrollmentBatchEntries
            .Where(e => e.BatchId == batchId && exhaustedIds.Contains(e.Id));

        // The update must run before the delete below. Its filter finds entries through the
        // exhausted failure rows, so deleting those first would leave nothing to reopen and the
        // method would return 0.
        var reopened = await entriesToReopen.ExecuteUpdateAsync(setters => setters
            .SetProperty(e => e.Attempts, 0)
            .SetProperty(e => e.NextAttemptUtc, default(DateTime))
            .SetProperty(e => e.DateProcessedUtc, default(DateTime))
            .SetProperty(e => e.EnrollmentId, _ => null));

        // This re-runs the same query as the update. It removes only failures with the exhaustion
        // code and leaves the batch's other failure codes in place.
        await exhaustedEntriesQuery(batchId).ExecuteDeleteAsync();

        return reopened;
    }

    /// <summary>
    /// An entry counts as handled by processing when it has attempts, a scheduled retry or a linked
    /// enrollment, or a failure whose code is not one of the load-phase failure codes. Load-phase
    /// failures alone return false.
    /// </summary>
    public Task<bool> HasEntriesHandledByProcessingAsync(Guid batchId)
    {
        var loadPhaseCodes = toCodes(BioEnrollmentBatchFailures.LoadPhaseFailures);
        return dbContext.BioEnrollmentBatchEntries.AnyAsync(e =>
            e.BatchId == batchId &&
            (e.Attempts > 0 || e.NextAttemptUtc != default || e.EnrollmentId != null ||
             (e.Failure != null && !loadPhaseCodes.Contains(e.Failure.FailureCode))));
    }

    /// <summary>
    /// The path digests of the entries the batch already has.
    /// </summary>
    public async Task<HashSet<string>> FetchExistingPathsAsync(Guid batchId, CancellationToken ct)
    {
        // Duplicate digests collapse in the returned set, so its count can be lower than the
        // number of entries.
        var digests = await dbContext.BioEnrollmentBatchEntries
            .AsNoTracking()
            .Where(t => t.BatchId == batchId)
            .Select(t => t.PathDigest)
            .ToListAsync(ct);

        return digests.ToHashSet();
    }
        
    public Task<PaginatedSearchResponse<BioEnrollmentBatchSummary>> ListAsync(Guid? subscriptionId, BioEnrollmentBatchSearchParams searchParams)
    {
        var query = dbContext.BioEnrollmentBatches.AsNoTracking();

        if (subscriptionId.HasValue)
        {
            query = query.Where(bs => bs.SubscriptionId == subscriptionId.Value);
        }

        if (!string.IsNullOrEmpty(searchParams.FileName))
        {
            // This is a prefix match and is translated to SQL LIKE. Case sensitivity follows the
            // database collation.
            query = query.Where(bs => bs.FileName.StartsWith(searchParams.FileName));
        }

        return query
            .ToDtoPaginatedSearchResponseByDateAsync(
                batch => batch.DateCreatedUtc,
                batch => this.modelConverter.ToSummary<BioEnrollmentBatchSummary>(batch),
                summary => summary.DateCreated,
                searchParams);
    }

    public async Task<PaginatedSearchResponse<BioEnrollmentBatchEntryModel>> SearchEntriesAsync(
        Guid batchId, BioEnrollmentBatchEntrySearchParams queryParams)
    {
        var order = BioEnrollmentBatchEntryOrdering.Parse(queryParams.OrderBy);

        var query = dbContext.BioEnrollmentBatchEntries
            .AsNoTracking()
            .Where(entry => entry.BatchId == batchId);

        if (queryParams.Processed != null)
        {
            query = queryParams.Processed.Value
                ? query.Where(entry => entry.DateProcessedUtc != default)
                : query.Where(entry => entry.DateProcessedUtc == default);
        }

        if (queryParams.Success != null)
        {
            // Success = false selects entries that have a failure row. Entries with neither a
            // successful enrollment nor a failure appear under neither true nor false.
            query = queryParams.Success.Value
                ? query.Where(entry => entry.Enrollment != null && entry.Enrollment.Success == true)
                : query.Where(entry => entry.Failure != null);
        }

        if (!string.IsNullOrEmpty(queryParams.SubjectIdentifier))
        {
            // Entries with a null identifier are excluded whenever this filter is given.
            query = query.Where(entry => entry.SubjectIdentifier != null && entry.SubjectIdentifier.StartsWith(queryParams.SubjectIdentifier));
        }

        if (!string.IsNullOrEmpty(queryParams.Path))
        {
            query = query.Where(entry => entry.Path != null && entry.Path.StartsWith(queryParams.Path));
        }

        // The total is counted on the filtered query before ordering and paging, so it covers all
        // matches and not just the returned page.
        var totalCount = await query.CountWithTimeQuotaAsync();

        var entries = await BioEnrollmentBatchEntryOrdering
        .OrderEntries(query, order, queryParams.Order)
        .Include(entry => entry.Failure)
        .Include(entry => entry.Enrollment)
        .Skip(queryParams.Offset)
        .Take(queryParams.Limit)
        .TagWithFuncName()
        .ToListAsync();

        var dtoList = entries.Select(entry => this.modelConverter.ToModel(entry));

        return new PaginatedSearchResponse<BioEnrollmentBatchEntryModel>(dtoList, totalCount);
    }
}
