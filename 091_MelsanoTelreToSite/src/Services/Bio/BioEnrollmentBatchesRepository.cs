/*
 * Reads and stages batch-enrollment data through the shared EF Core AppDbContext. AddAsync only
 * stages a batch, and nothing in this class saves, so the caller must save the context. The query
 * methods run without change tracking. They add filters only for the criteria that were supplied,
 * fix a sort order, and then pass the query to pagination helpers that turn rows into API models
 * through ModelConverter.
 */
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioEnrollmentBatchesRepository
{
    private readonly AppDbContext _dbContext;
    private readonly ModelConverter _modelConverter;

    public BioEnrollmentBatchesRepository(AppDbContext dbContext, ModelConverter mc)
    {
        _dbContext = dbContext;
        _modelConverter = mc;
    }

    /// <summary>
    /// Adds the entity to the change tracker only; no row is written until the shared context is
    /// saved.
    /// </summary>
    public async Task AddAsync(BioEnrollmentBatch entity)
    {
        await _dbContext.BioEnrollmentBatches.AddAsync(entity);
    }

    public async Task<BioEnrollmentBatch?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        return await _dbContext.BioEnrollmentBatches
            .FirstOrDefaultAsync(bbe => bbe.Id == id, ct);
    }

    /// <summary>
    /// Returns the stored PathDigest values, not raw paths, for the batch's entries; the set drops
    /// duplicates and allows fast membership tests.
    /// </summary>
    public async Task<HashSet<string>> FetchExistingPathsAsync(Guid batchId, CancellationToken ct)
    {
        var paths = await _dbContext.BioEnrollmentBatchEntries
            .AsNoTracking()
            .Where(t => t.BatchId == batchId)
            .Select(t => t.PathDigest)
            .ToListAsync(ct);
        return paths.ToHashSet();
    }

    public Task<PaginatedSearchResponse<BioEnrollmentBatchSummary>> ListAsync(
        Guid? subscriptionId,
        BioEnrollmentBatchSearchParams searchParams)
    {
        var baseQuery = _dbContext.BioEnrollmentBatches.AsNoTracking();
        // A null subscriptionId applies no subscription filter, so batches from all subscriptions
        // are listed.
        if (subscriptionId.HasValue)
        {
            baseQuery = baseQuery.Where(bs => bs.SubscriptionId == subscriptionId.Value);
        }
        if (!string.IsNullOrEmpty(searchParams.FileName))
        {
            // Prefix match: "scan" matches "scan_01.csv" but not "old_scan.csv".
            baseQuery = baseQuery.Where(bs => bs.FileName.StartsWith(searchParams.FileName));
        }
        // Newest batches come first; the helper gets the entity date, the summary converter and
        // the summary date along with the paging params.
        return baseQuery
            .OrderByDescending(batch => batch.DateCreatedUtc)
            .ToDtoPaginatedSearchResponseByDateAsync(
                batch => batch.DateCreatedUtc,
                batch => _modelConverter.ToSummary<BioEnrollmentBatchSummary>(batch),
                summary => summary.DateCreated,
                searchParams);
    }

    public Task<PaginatedSearchResponse<BioEnrollmentBatchEntryModel>> SearchEntriesAsync(
        Guid batchId,
        BioEnrollmentBatchEntrySearchParams queryParams)
    {
        var baseQuery = _dbContext.BioEnrollmentBatchEntries
            .Include(e => e.Failure)
            .Include(e => e.Enrollment)
            .Where(entry => entry.BatchId == batchId)
            .AsNoTracking();
        // Processed is tri-state: true keeps processed entries, false keeps unprocessed ones, and
        // null adds no filter. An entry counts as unprocessed while DateProcessedUtc still holds
        // default(DateTime).
        if (queryParams.Processed == true)
        {
            baseQuery = baseQuery.Where(entry => entry.DateProcessedUtc != default(DateTime));
        }
        else if (queryParams.Processed == false)
        {
            baseQuery = baseQuery.Where(entry => entry.DateProcessedUtc == default(DateTime));
        }

        // Success true needs an enrollment marked successful, and false needs a failure record, so
        // an entry with neither matches neither filter.
        if (queryParams.Success == true)
        {
            baseQuery = baseQuery.Where(entry => entry.Enrollment != null && entry.Enrollment.Success == true);
        }
        else if (queryParams.Success == false)
        {
            baseQuery = baseQuery.Where(entry => entry.Failure != null);
        }
        if (!string.IsNullOrEmpty(queryParams.SubjectIdentifier))
        {
            // When this filter is set, entries without a subject identifier are excluded.
            baseQuery = baseQuery.Where(entry =>
                entry.SubjectIdentifier != null && entry.SubjectIdentifier.StartsWith(queryParams.SubjectIdentifier));
        }
        if (!string.IsNullOrEmpty(queryParams.Path))
        {
            baseQuery = baseQuery.Where(entry =>
                entry.Path != null && entry.Path.StartsWith(queryParams.Path));
        }
        // Sorting by Id ascending matches the Id cursor passed to the pagination helper.
        return baseQuery
            .OrderBy(entry => entry.Id)
            .ToDtoPaginatedListByCursorAsync(
                entry => entry.Id,
                model => _modelConverter.ToModel(model),
                model => model.Id,
                queryParams);
    }
}
