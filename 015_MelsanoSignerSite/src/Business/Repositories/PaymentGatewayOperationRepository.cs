/*
 * Reads payment gateway operation records for filtering, paging, status statistics and lookups,
 * and purges old ones in batches. Enum filters are turned into stored codes with
 * EnumEncoding.GetCode before being compared with the StatusCode, TypeCode and GatewayCode
 * columns. Reads use AsNoTracking, so returned entities are detached, while the batch delete runs
 * directly in the database without SaveChangesAsync. It also looks up subscription names by id and
 * a single invoice.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using System.Reflection.Metadata.Ecma335;

namespace Melsano.Signer.Site.Business.Repositories;

public class PaymentGatewayOperationRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public PaymentGatewayOperationRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    /// <summary>
    /// Each parameter that is set adds one more condition, so filters combine with AND; From and To
    /// are inclusive bounds.
    /// </summary>
    public async Task<PaginatedSearchResponse<PaymentGatewayOperation>> SelectPaginatedAsync(PaymentGatewayOperationListParameters parameters)
    {
        var query = dbContext.PaymentGatewayOperations
            .AsNoTracking();

        if (parameters.Status.HasValue)
        {
            var statusCode = EnumEncoding.GetCode(parameters.Status.Value);
            query = query.Where(o => o.StatusCode == statusCode);
        }

        if (parameters.Type.HasValue)
        {
            var typeCode = EnumEncoding.GetCode(parameters.Type.Value);
            query = query.Where(o => o.TypeCode == typeCode);
        }

        if (parameters.Gateway.HasValue)
        {
            var gatewayCode = EnumEncoding.GetCode(parameters.Gateway.Value);
            query = query.Where(o => o.GatewayCode == gatewayCode);
        }

        if (parameters.SubscriptionId.HasValue)
        {
            query = query.Where(o => o.SubscriptionId == parameters.SubscriptionId.Value);
        }

        if (parameters.From.HasValue)
        {
            // Converting the DateTimeOffset to UTC keeps the comparison with DateUtc consistent
            // whatever offset the caller sent.
            var fromUtc = parameters.From.Value.UtcDateTime;
            query = query.Where(o => o.DateUtc >= fromUtc);
        }

        if (parameters.To.HasValue)
        {
            var toUtc = parameters.To.Value.UtcDateTime;
            query = query.Where(o => o.DateUtc <= toUtc);
        }

        // Counted before paging, so total covers every matching row rather than just the page;
        // e.g. 45 matches with Offset 40 and Limit 20 give 5 items and a total of 45.
        var total = await query.CountAsync();

        // Newest first; a fixed order is what makes Skip and Take return consistent pages.
        var result = await query
            .OrderByDescending(o => o.DateUtc)
            .Skip(parameters.Offset)
            .Take(parameters.Limit)
            .ToListAsync();

        return new PaginatedSearchResponse<PaymentGatewayOperation>(result, total);
    }

    public async Task<PaymentGatewayOperation> SelectByIdAsync(Guid id)
    => await dbContext.PaymentGatewayOperations
           .AsNoTracking()
           .FirstOrDefaultAsync(o => o.Id == id)
       ?? throw exception.Api(ErrorCodes.BILLING_OPERATION_NOT_FOUND, new { id });

    /// <summary>
    /// Only rows since last30DaysUtc are read, so the 7-day and 24-hour counts are subsets of that
    /// window, and statuses with no rows in 30 days are absent from the list. Example: one status
    /// with rows 2, 5 and 20 days old gives 3, 2 and 0.
    /// </summary>
    public async Task<List<PaymentGatewayOperationOutcomeCounts>> SelectOutcomeCountsAsync(
        DateTime last30DaysUtc,
        DateTime last7DaysUtc,
        DateTime last24HoursUtc)
    {
        // Info operations are left out of the outcome counts.
        var infoCode = EnumEncoding.GetCode(PaymentGatewayOperationStatus.Info);

        return await dbContext.PaymentGatewayOperations
            .AsNoTracking()
            .Where(o => o.DateUtc >= last30DaysUtc && o.StatusCode != infoCode)
            .GroupBy(o => o.StatusCode)
            .Select(g => new PaymentGatewayOperationOutcomeCounts
            {
                StatusCode = g.Key,
                Last30Days = g.Count(),
                Last7Days = g.Count(o => o.DateUtc >= last7DaysUtc),
                Last24Hours = g.Count(o => o.DateUtc >= last24HoursUtc),
            })
            .ToListAsync();
    }

    /// <summary>
    /// Take limits one delete to batchSize rows and the result is the number removed, so zero means
    /// no older rows were left; ExecuteDeleteAsync acts on the database at once, bypassing tracked
    /// entities and SaveChangesAsync.
    /// </summary>
    public Task<int> DeleteOlderThanAsync(DateTime cutoffUtc, int batchSize, CancellationToken ct = default)
        => dbContext.PaymentGatewayOperations
            .Where(o => o.DateUtc < cutoffUtc)
            .Take(batchSize)
            .ExecuteDeleteAsync(ct);

    /// <summary>
    /// The cast to DateTime? makes the result null when no operation has that status, instead of
    /// DateTime.MinValue.
    /// </summary>
    public async Task<DateTime?> SelectLastDateUtcAsync(PaymentGatewayOperationStatus status)
    {
        var statusCode = EnumEncoding.GetCode(status);

        return await dbContext.PaymentGatewayOperations
            .AsNoTracking()
            .Where(o => o.StatusCode == statusCode)
            .OrderByDescending(o => o.DateUtc)
            .Select(o => (DateTime?)o.DateUtc)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Duplicates are removed first, and an empty input returns an empty map without querying; ids
    /// with no matching subscription are simply missing from the result.
    /// </summary>
    public async Task<Dictionary<Guid, string>> SelectOrganizationNamesAsync(IEnumerable<Guid> subscriptionIds)
    {
        var ids = subscriptionIds.Distinct().ToList();
        if (!ids.Any())
        {
            return new Dictionary<Guid, string>();
        }

        var subscriptions = await dbContext.Subscriptions
            .AsNoTracking()
            .Where(s => ids.Contains(s.Id))
            .ToListAsync();

        return subscriptions.ToDictionary(s => s.Id, s => s.Name);
    }

    /// <summary>
    /// Returns null both when no id is given, without querying, and when no invoice has that id.
    /// </summary>
    public async Task<Invoice?> SelectInvoiceOrDefaultAsync(int? invoiceId)
    {
        if (!invoiceId.HasValue)
        {
            return null;
        }

        var invoice = await dbContext.Invoices
            .AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == invoiceId.Value);

        return invoice;
    }
}

/// <summary>
/// Holds one status row produced by SelectOutcomeCountsAsync; StatusCode is the stored code, not
/// the enum value.
/// </summary>
public class PaymentGatewayOperationOutcomeCounts
{
    public string StatusCode { get; set; }
    public int Last30Days { get; set; }
    public int Last7Days { get; set; }
    public int Last24Hours { get; set; }
}
