/*
 * Computes manual-validation statistics over a bounded period. It produces outcome counts and
 * response times per analyst and per manager, counts of resolved validations, and a paged list of
 * finished analyses. Public entry points first run ValidatePeriod, and ValidatePaging for lists,
 * which fill in a missing end and reject reversed or too-long periods. GetAsync and
 * GetAnalystRowsAsync share getAnalysisRowsAsync, which loads finished analyses ending in the
 * half-open period; toAnalystStats then groups them by user for one role. Process stats query
 * validations separately, by resolution time, and stored codes are trimmed before being compared
 * with enum codes.
 */
using System.Linq.Expressions;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services.Bio.ManualValidation;

public partial class BioManualValidationStatsService
{
    private readonly AppDbContext dbContext;
    private readonly ITimeProvider timeProvider;

    /// <summary>
    /// Upper bound on end minus start in ValidatePeriod; a period of exactly 366 days passes, one
    /// tick longer fails.
    /// </summary>
    public const int MaxPeriodDays = 366;

    /// <summary>
    /// Largest limit ValidatePaging accepts; the smallest is 1.
    /// </summary>
    public const int MaxPageSize = 200;


    /// <summary>
    /// The final statuses the process stats count; the lists of analyses filter on their own
    /// outcome codes instead.
    /// </summary>
    private static readonly string[] ResolvedStatusCodes = new[]
    {
        EnumEncoding.GetCode(BioManualValidationStatuses.Approved),
        EnumEncoding.GetCode(BioManualValidationStatuses.Rejected),
        EnumEncoding.GetCode(BioManualValidationStatuses.Expired),
        EnumEncoding.GetCode(BioManualValidationStatuses.Abandoned),
    };


    /// <summary>
    /// Flat projection of one finished analysis with its analyst's user and status, loaded into
    /// memory so grouping, counting and averaging run client-side.
    /// </summary>
    private class AnalysisRow
    {
        public Guid AnalystId { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// Status code of the analyst, not of the analysis; toAnalystStats reads it from the first
        /// row of each group.
        /// </summary>
        public string StatusCode { get; set; }
        public string RoleCode { get; set; }
        public string OutcomeCode { get; set; }
        public DateTime DateStartedUtc { get; set; }
        public DateTime DateEndedUtc { get; set; }
    }


    /// <summary>
    /// Flat projection of one resolved validation, for the process stats.
    /// </summary>
    private class ValidationRow
    {
        public string StatusCode { get; set; }
        public DateTime DateEnqueuedUtc { get; set; }
        public DateTime DateResolvedUtc { get; set; }
        public bool Conflicted { get; set; }
    }


    public BioManualValidationStatsService(AppDbContext dbContext, ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// The caller's parameters are replaced by the validated ones, so the later queries always see
    /// a concrete end date and only the start and end are carried forward. Both role lists come
    /// from one in-memory row set; the process stats need a second query.
    /// </summary>
    public async Task<BioManualValidationStatsModel> GetAsync(BioManualValidationStatsSearchParams searchParams)
    {
        searchParams = ValidatePeriod(searchParams.StartDate, searchParams.EndDate);
        var rows = await getAnalysisRowsAsync(searchParams, analystId: null);
        var result = new BioManualValidationStatsModel
        {
            Analysts = toAnalystStats(rows, BioManualValidationRoles.Analyst),
            Managers = toAnalystStats(rows, BioManualValidationRoles.Manager),
        };
        result.Process = await getProcessStatsAsync(searchParams);
        return result;
    }

    /// <summary>
    /// Example: with the end omitted it becomes timeProvider.Now; if that is 400 days after the
    /// start, the length check throws.
    /// </summary>
    public BioManualValidationStatsSearchParams ValidatePeriod(DateTimeOffset? startDate, DateTimeOffset? endDate)
    {
        if (startDate is not { } start)
        {
            throw new ApiException(ErrorCodesV2.InvalidParam, "The start date is required.");
        }

        var end = endDate ?? timeProvider.Now;
        // Equal start and end are rejected, so the half-open period used by the queries is never
        // empty.
        if (end <= start)
        {
            throw new ApiException(ErrorCodesV2.InvalidParam, "The end date must be after the start date.");
        }
        if (end - start > TimeSpan.FromDays(MaxPeriodDays))
        {
            throw new ApiException(ErrorCodesV2.InvalidParam, $"The period cannot be longer than {MaxPeriodDays} days.");
        }

        return new BioManualValidationStatsSearchParams
        {
            StartDate = start,
            EndDate = end,
        };
    }

    /// <summary>
    /// Expects a period already returned by ValidatePeriod, since the start and end are
    /// dereferenced without checks. Rows are limited to one analyst, so each role list has at most
    /// one entry, and SingleOrDefault yields null when the analyst finished nothing in that role.
    /// </summary>
    public async Task<(BioManualValidationAnalystStatsModel Analyst, BioManualValidationAnalystStatsModel Manager)> GetAnalystRowsAsync(
        Guid analystId,
        BioManualValidationStatsSearchParams validatedPeriod)
    {
        var rows = await getAnalysisRowsAsync(validatedPeriod, analystId);
        return (
            toAnalystStats(rows, BioManualValidationRoles.Analyst).SingleOrDefault(),
            toAnalystStats(rows, BioManualValidationRoles.Manager).SingleOrDefault());
    }

    /// <summary>
    /// Accepts offset zero or more and a limit from 1 to MaxPageSize inclusive; anything else
    /// throws InvalidParam.
    /// </summary>
    public void ValidatePaging(int offset, int limit)
    {
        if (offset < 0)
        {
            throw new ApiException(ErrorCodesV2.InvalidParam, "The offset cannot be negative.");
        }
        if (limit < 1 || limit > MaxPageSize)
        {
            throw new ApiException(ErrorCodesV2.InvalidParam, $"The limit must be between 1 and {MaxPageSize}.");
        }
    }

    /// <summary>
    /// A null analystId lists every analyst's finished analyses. Sorting by end time and then by
    /// Id, both descending, gives a fixed order, so rows sharing an end time do not shift between
    /// pages.
    /// </summary>
    public async Task<PaginatedSearchResponse<BioManualValidationLatestAnalysisModel>> ListAnalysesAsync(Guid? analystId, BioManualValidationAnalystListSearchParams searchParams)
    {
        var period = ValidatePeriod(searchParams.StartDate, searchParams.EndDate);
        ValidatePaging(searchParams.Offset, searchParams.Limit);

        // Both bounds are taken in UTC to match the stored columns; the filter keeps ends in
        // [start, end).
        var (start, end) = (period.StartDate!.Value.UtcDateTime, period.EndDate!.Value.UtcDateTime);
        var queryable = dbContext.BioManualValidationAnalyses
            .AsNoTracking()
            .Where(a => a.OutcomeCode != null)
            .Where(a => a.DateEndedUtc >= start && a.DateEndedUtc < end);
        if (analystId is { } id)
        {
            queryable = queryable.Where(a => a.AnalystId == id);
        }

        // Counted on the filtered query before Skip and Take, so total is the full match count,
        // not the page size.
        var total = await queryable.CountAsync();
        var rows = await queryable
            .OrderByDescending(a => a.DateEndedUtc)
            .ThenByDescending(a => a.Id)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .Select(a => new
            {
                a.Id,
                a.AnalystId,
                UserId = a.Analyst.UserId,
                SubscriptionId = a.Validation.SubscriptionId,
                BioSessionId = a.Validation.BioSessionId,
                a.DateStartedUtc,
                a.DateEndedUtc,
                a.RoleCode,
                a.OutcomeCode,
                a.Slot,
            })
            .ToListAsync();

        // Stored times are given Utc kind so each DateTimeOffset gets a zero offset rather than
        // the machine's local one. OutcomeCode cannot be null here because the query excluded such
        // rows, and both codes are trimmed before decoding.
        var items = rows
            .Select(r => new BioManualValidationLatestAnalysisModel
            {
                Id = r.Id,
                AnalystId = r.AnalystId,
                UserId = r.UserId,
                SubscriptionId = r.SubscriptionId,
                BioSessionId = r.BioSessionId,
                DateStarted = new DateTimeOffset(DateTime.SpecifyKind(r.DateStartedUtc, DateTimeKind.Utc)),
                DateEnded = new DateTimeOffset(DateTime.SpecifyKind(r.DateEndedUtc, DateTimeKind.Utc)),
                Role = EnumEncoding.GetValue<BioManualValidationRoles>(r.RoleCode.Trim()),
                Outcome = EnumEncoding.GetValue<BioManualValidationAnalysisOutcomes>(r.OutcomeCode!.Trim()),
                Duration = r.DateEndedUtc - r.DateStartedUtc,
                Slot = r.Slot,
            })
            .ToList();
        return new PaginatedSearchResponse<BioManualValidationLatestAnalysisModel>(items, total);
    }

    /// <summary>
    /// Only analyses with an outcome count as finished. The optional analyst filter is applied
    /// before the period filter, and both narrow the same query.
    /// </summary>
    private async Task<List<AnalysisRow>> getAnalysisRowsAsync(BioManualValidationStatsSearchParams searchParams, Guid? analystId)
    {
        var queryable = dbContext.BioManualValidationAnalyses
            .AsNoTracking()
            .Where(a => a.OutcomeCode != null);
        if (analystId is { } id)
        {
            queryable = queryable.Where(a => a.AnalystId == id);
        }

        var s = searchParams.StartDate!.Value.UtcDateTime;
        var e = searchParams.EndDate!.Value.UtcDateTime;
        queryable = queryable.Where(a => a.DateEndedUtc >= s && a.DateEndedUtc < e);

        return await queryable
            .Select(a => new AnalysisRow
            {
                AnalystId = a.AnalystId,
                UserId = a.Analyst.UserId,
                StatusCode = a.Analyst.StatusCode,
                RoleCode = a.RoleCode,
                OutcomeCode = a.OutcomeCode,
                DateStartedUtc = a.DateStartedUtc,
                DateEndedUtc = a.DateEndedUtc,
            })
            .ToListAsync();
    }

    /// <summary>
    /// Keeps one role's rows and groups them by UserId. Six outcomes are counted, and any other
    /// outcome code adds to no count and to no part of the sort total. Groups are sorted by that
    /// total, descending, then by UserId.
    /// </summary>
    private static List<BioManualValidationAnalystStatsModel> toAnalystStats(List<AnalysisRow> rows, BioManualValidationRoles role)
    {
        var roleCode = EnumEncoding.GetCode(role);
        var grouped = rows.Where(r => r.RoleCode.Trim() == roleCode)
            .GroupBy(r => r.UserId)
            .Select(g =>
            {
                // Only outcomes in BioManualValidationService.RealVerdictOutcomeCodes feed the
                // average response time; with none it is null. Example: verdicts taking 1200 ms
                // and 1801 ms average 1500.5, which Math.Round's default midpoint-to-even rounding
                // turns into 1500.
                var real = g.Where(r => BioManualValidationService.RealVerdictOutcomeCodes.Contains(r.OutcomeCode.Trim()))
                    .ToList();
                return new BioManualValidationAnalystStatsModel
                {
                    AnalystId = g.First().AnalystId,
                    UserId = g.Key,
                    Status = EnumEncoding.GetValue<BioManualValidationAnalystStatuses>(g.First().StatusCode.Trim()),
                    Approved = countOutcome(g, BioManualValidationAnalysisOutcomes.Approved),
                    Rejected = countOutcome(g, BioManualValidationAnalysisOutcomes.Rejected),
                    NotSure = countOutcome(g, BioManualValidationAnalysisOutcomes.NotSure),
                    NoResponse = countOutcome(g, BioManualValidationAnalysisOutcomes.NoResponse),
                    Paused = countOutcome(g, BioManualValidationAnalysisOutcomes.PausedByAnalyst),
                    Cancelled = countOutcome(g, BioManualValidationAnalysisOutcomes.Cancelled),
                    AverageResponseTimeMs = real.Count == 0 ? null : Math.Round(real.Average(r => (r.DateEndedUtc - r.DateStartedUtc).TotalMilliseconds)),
                };
            })
            .OrderByDescending(s => s.Approved + s.Rejected + s.NotSure + s.NoResponse + s.Paused + s.Cancelled)
            .ThenBy(s => s.UserId)
            .ToList();
        return grouped;
    }

    /// <summary>
    /// Validations resolved in the period, by final status; conflicted ones are those that went to a
    /// manager, whatever their end. The time in queue runs from enqueueing to resolution.
    /// </summary>
    private async Task<BioManualValidationProcessStatsModel> getProcessStatsAsync(BioManualValidationStatsSearchParams searchParams)
    {
        // Counts validations in a final status by their resolution time, so one enqueued before
        // the period but resolved within it is included. Conflicted counts rows across every final
        // status. The average queue time covers all rows: a validation resolved ten minutes after
        // enqueueing adds 600000 ms.
        var s = searchParams.StartDate!.Value.UtcDateTime;
        var e = searchParams.EndDate!.Value.UtcDateTime;
        var rows = await dbContext.BioManualValidations
            .AsNoTracking()
            .Where(v => ResolvedStatusCodes.Contains(v.StatusCode))
            .Where(v => v.DateResolvedUtc >= s && v.DateResolvedUtc < e)
            .Select(v => new ValidationRow
            {
                StatusCode = v.StatusCode,
                DateEnqueuedUtc = v.DateEnqueuedUtc,
                DateResolvedUtc = v.DateResolvedUtc!.Value,
                Conflicted = v.DateConflictedUtc != null,
            })
            .ToListAsync();
        // Stored status codes are trimmed before being compared with the enum code.
        int count(BioManualValidationStatuses status) => rows.Count(r => r.StatusCode.Trim() == EnumEncoding.GetCode(status));
        return new BioManualValidationProcessStatsModel
        {
            Approved = count(BioManualValidationStatuses.Approved),
            Rejected = count(BioManualValidationStatuses.Rejected),
            Expired = count(BioManualValidationStatuses.Expired),
            Abandoned = count(BioManualValidationStatuses.Abandoned),
            Conflicted = rows.Count(r => r.Conflicted),
            AverageTimeInQueueMs = rows.Count == 0 ? null : Math.Round(rows.Average(r => (r.DateResolvedUtc - r.DateEnqueuedUtc).TotalMilliseconds)),
        };
    }

    /// <summary>
    /// Counts rows whose trimmed outcome code equals the outcome's code exactly; toAnalystStats
    /// calls it once per outcome for each group.
    /// </summary>
    private static int countOutcome(IEnumerable<AnalysisRow> rows, BioManualValidationAnalysisOutcomes outcome)
    {
        var code = EnumEncoding.GetCode(outcome);
        return rows.Count(r => r.OutcomeCode.Trim() == code);
    }
}
