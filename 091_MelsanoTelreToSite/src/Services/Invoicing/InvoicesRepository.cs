/*
 * Data access for invoices and their billing transactions over AppDbContext. It looks up invoices
 * by id, by a date they cover, and as the first, latest or first pending one for a subscription.
 * It also adds new invoices and pages invoice summaries. Both unbilled-transaction queries build
 * on one base query that filters, projects and orders transactions oldest first. CreateAsync only
 * adds the entity to the context, so the caller must save changes.
 */
using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Entities;
using Melsano.TelreTo.Site.ClientAppApi.Invoices;
using Melsano.TelreTo.Site.Classes.Invoicing;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.TelreTo.Site.Services.Invoicing;

public class InvoicesRepository
{
    /// <summary>
    /// Supplies the ids of new invoices as COMB GUIDs, which embed a timestamp.
    /// </summary>
    private ICombProvider _combProvider;
    private AppDbContext _dbContext;
    private ModelConverter _modelConverter;

    public InvoicesRepository(ICombProvider combProvider, AppDbContext dbContext, ModelConverter mc)
    {
        _combProvider = combProvider;
        _dbContext = dbContext;
        _modelConverter = mc;
    }

    /// <summary>
    /// Base query for transactions still unassigned, marked by an empty invoice id (or none: new
    /// transactions are stored without one), oldest first and untracked, so callers get read-only copies.
    /// </summary>
    private IQueryable<InvoiceTransactionDto> unbilledTransactions
    {
        get
        { 
            return _dbContext.Transactions
                .Where(t => t.InvoiceId == Guid.Empty || t.InvoiceId == null)
                .Select(t => new InvoiceTransactionDto
                {
                    Id = t.Id,
                    SubscriptionId = t.SubscriptionId,
                    DateUtc = t.DateUtc,
                    TypeCode = t.TypeCode,
                    InvoiceId = t.InvoiceId
                })
                .OrderBy(t => t.DateUtc)
                .TagWith("UnbilledTransactions")
                .AsNoTracking();
        }
    }

    public async Task<Invoice?> GetByIdAsync(Guid id)
    {
        return await _dbContext.Invoices.FirstOrDefaultAsync(i => i.Id == id);
    }

    public async Task<Invoice?> GetIncludingDateAsync(Guid subscriptionId, DateTimeOffset date)
    {
        // The range is half-open: an invoice from March 1 to April 1 covers March 31 23:59 but not
        // April 1 00:00, which belongs to the next period.
        return await _dbContext.Invoices
            .Where(i => i.SubscriptionId == subscriptionId && date.UtcDateTime >= i.StartDateUtc && date.UtcDateTime < i.EndDateUtc)
            .FirstOrDefaultAsync();
    }

    public async Task<Invoice?> GetLatestInvoiceAsync(Guid subscriptionId)
    {
        // Sorting by end date descending makes the first match the invoice that ends last.
        return await _dbContext.Invoices
            .OrderByDescending(i => i.EndDateUtc)
            .Where(i => i.SubscriptionId == subscriptionId)
            .FirstOrDefaultAsync();
    }

    public async Task<Invoice?> GetFirstInvoiceAsync(Guid subscriptionId)
    {
        return await _dbContext.Invoices
            .OrderBy(i => i.StartDateUtc)
            .Where(i => i.SubscriptionId == subscriptionId)
            .FirstOrDefaultAsync();
    }

    public async Task<Invoice?> GetFirstPendingInvoiceAsync(Guid subscriptionId)
    {
        // Any state other than Complete counts as pending, so the earliest not-yet-finished invoice is
        // returned.
        return await _dbContext.Invoices
            .OrderBy(i => i.StartDateUtc)
            .Where(i => i.SubscriptionId == subscriptionId && i.ProcessingStateCode != EnumEncoding.GetCode(InvoiceProcessingStates.Complete))
            .FirstOrDefaultAsync();
    }

    public async Task<Invoice> CreateAsync(Guid subscriptionId, DateTimeOffset startDate, DateTimeOffset endDate)
    {
        // The same instant comes in as DateTimeOffset, while queries filter on the UTC columns.
        var invoice = new Invoice
        {
            Id = _combProvider.Create(),
            StartDate = startDate,
            EndDate = endDate,
            SubscriptionId = subscriptionId
        };
        await _dbContext.Invoices.AddAsync(invoice);

        return invoice;
    }

    public async Task<PaginatedSearchResponse<InvoiceSummary>> SelectPaginatedAsync(PaginatedSearchParams searchParams, Guid? subscriptionId)
    {
        IQueryable<Entities.Invoice> query = _dbContext.Invoices;

        if (subscriptionId != null)
        {
            query = query.Where(t => t.SubscriptionId == subscriptionId);
        }

        query = query.OrderBy(t => t.StartDateUtc, searchParams.Order);

        // The count is taken before Skip/Take, so it is the total number of matches. With 45
        // invoices, Offset 40 and Limit 10, the page holds 5 summaries and the count is 45.
        int count = await query.CountAsync();
        var invoices = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        // Summaries are converted in memory after the page has been loaded.
        var summaries = invoices.Select(_modelConverter.ToSummary);
        return new PaginatedSearchResponse<InvoiceSummary>(summaries, count);
    }

    /// <summary>
    /// Because the base query is ordered by date, this returns the oldest unbilled transaction of
    /// the subscription inside the period, or null if there is none.
    /// </summary>
    public async Task<InvoiceTransactionDto?> GetFirstUnbilledTransactionAsync(Guid subscriptionId, InvoicePeriod period, CancellationToken ct = default)
    {
        return await unbilledTransactions
            .Where(t => t.SubscriptionId == subscriptionId && t.DateUtc >= period.StartDate.UtcDateTime && t.DateUtc < period.EndDate.UtcDateTime)
            .FirstOrDefaultAsync(t => t.SubscriptionId == subscriptionId, ct);
    }

    /// <summary>
    /// The invoice argument gives the period bounds, and timeReference cuts off newer transactions.
    /// With a period of June 1 to July 1, a reference of June 20 and batchSize 100, it returns up
    /// to 100 of the oldest unbilled transactions dated June 1 to June 19.
    /// </summary>
    public async Task<List<InvoiceTransactionDto>> GetUnbilledTransactionsAsync(Guid subscriptionId, Invoice period, DateTimeOffset timeReference, int batchSize, CancellationToken ct = default)
    {
        return await unbilledTransactions
            .Where(t => t.SubscriptionId == subscriptionId && t.DateUtc >= period.StartDateUtc && t.DateUtc < period.EndDateUtc && t.DateUtc < timeReference.UtcDateTime)
            .Take(batchSize)
            .ToListAsync(ct);
    }
}
