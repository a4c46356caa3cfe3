/*
 * Loads an invoice's transactions, with each transaction's document and its creator, through the
 * EF Core context, either as a full list or as one page. The page is converted to list models with
 * a total count for the caller.
 */
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class TransactionRepository
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    public TransactionRepository(AppDbContext dbContext, ModelConverter modelConverter)
    {
        this.dbContext = dbContext;
        mc = modelConverter;
    }

    public async Task<List<Transaction>> SelectByInvoiceIdAsync(int invoiceId)
    {
        // Global query filters are bypassed, so rows they would hide are still returned, in Id
        // order.
        return await dbContext.Transactions
            .IgnoreQueryFilters()
            .Where(t => t.InvoiceId == invoiceId)
            .Include(t => t.Document.CreatedBy)
            .OrderBy(t => t.Id)
            .ToListAsync();
    }

    public async Task<PaginatedSearchResponse<TransactionListItemModel>> SelectPaginatedAsync(
        int invoiceId,
        TransactionsPaginatedSearchParams searchParams)
    {
        IQueryable<Transaction> query = dbContext.Transactions
            .IgnoreQueryFilters()
            .Where(t => t.InvoiceId == invoiceId)
            .Include(t => t.Document.CreatedBy)
            .OrderBy(t => t.Id);

        // Counted before Skip and Take, so the total covers every matching transaction, not just
        // this page.
        var totalCount = await query.CountAsync();

        // PageIndex is one-based: PageIndex 3 with PageSize 20 skips 40, giving rows 41 to 60 in
        // Id order.
        var skip = (searchParams.PageIndex - 1) * searchParams.PageSize;

        var selectedTransactions = await query
            .Skip(skip)
            .Take(searchParams.PageSize)
            .ToListAsync();

        // Conversion runs in memory on the loaded page only.
        var transactions = selectedTransactions.Select(t => mc.ToListModel(t)).ToList();
        return new PaginatedSearchResponse<TransactionListItemModel>(
            transactions,
            totalCount);
    }
}
