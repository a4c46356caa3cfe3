/*
 * Queries and creates tax receipts tied to invoices. Every read passes through addIncludes, which
 * drops the model's global query filters and eager-loads invoice, subscription and owner.
 * Single-receipt lookups return null on no match, except SelectByIdAsync, which throws. The
 * paginated search combines optional filters and asks TresholdCountAsync for the total, using
 * thresholds from TotalsConfig. CreateAsync can defer saving so the caller can batch several
 * changes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Site.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class ReceiptRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<TotalsConfig> totalsConfig;

        public ReceiptRepository(AppDbContext dbContext, ExceptionBuilder exception, IOptions<TotalsConfig> totalsConfig)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.totalsConfig = totalsConfig;
        }

        /// <summary>
        /// IgnoreQueryFilters applies to the whole query, so receipts hidden by global filters are
        /// still returned by every read here.
        /// </summary>
        private IQueryable<Receipt> addIncludes(IQueryable<Receipt> query)
        {
            return query.IgnoreQueryFilters()
                .Include(r => r.Invoice).ThenInclude(i => i.Subscription).ThenInclude(s => s.Owner);
        }

        public async Task<Receipt> SelectByIdAsync(Guid id)
        {
            var query = dbContext.Receipts.Where(r => r.Id == id);
            var receipt = await addIncludes(query).FirstOrDefaultAsync();
            // Throws RECEIPT_NOT_FOUND, with no id attached, when no receipt matches.
            return receipt ?? throw exception.Api(ErrorCodes.RECEIPT_NOT_FOUND);
        }

        /// <summary>
        /// Results are sorted oldest first by CreationDateUtc.
        /// </summary>
        public async Task<List<Receipt>> SelectByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts.Where(r => r.InvoiceId == invoiceId);
            return await addIncludes(query)
                .OrderBy(r => r.CreationDateUtc)
                .ToListAsync();
        }

        /// <summary>
        /// Sorts newest first and takes the top row, so this returns the latest receipt in any
        /// status.
        /// </summary>
        public async Task<Receipt?> SelectMostRecentByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts.Where(r => r.InvoiceId == invoiceId);
            return await addIncludes(query).OrderByDescending(r => r.CreationDateUtc).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same as the most-recent lookup, but only Issued receipts count, so an older issued
        /// receipt wins over a newer one in another status.
        /// </summary>
        public async Task<Receipt?> SelectIssuedReceiptByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts.Where(r => r.InvoiceId == invoiceId && r.ReceiptStatus == ReceiptStatus.Issued);
            return await addIncludes(query).OrderByDescending(r => r.CreationDateUtc).FirstOrDefaultAsync();
        }

        /// <summary>
        /// No ordering is applied, so if two receipts share a gateway and key, which one comes back
        /// is not fixed.
        /// </summary>
        public async Task<Receipt?> SelectByGatewayKeyAsync(ReceiptGatewayTypes gateway, string gatewayId)
        {
            var query = dbContext.Receipts.Where(r => r.ReceiptGateway == gateway && r.GatewayReceiptKey == gatewayId);
            return await addIncludes(query).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Each filter is optional and the filters are combined with AND. With no filters set, all
        /// receipts are paged. For example, Offset 20 and Limit 10 yield the 21st to 30th newest
        /// receipts.
        /// </summary>
        public async Task<PaginatedSearchResponse<Receipt>> SelectPaginatedAsync(ReceiptsSearchRequest request)
        {
            IQueryable<Receipt> filterQuery = dbContext.Receipts.AsQueryable();
            if (request.SubscriptionId.HasValue)
                filterQuery = filterQuery.Where(r => r.Invoice.SubscriptionId == request.SubscriptionId.Value);
            if (request.Year.HasValue)
                filterQuery = filterQuery.Where(r => r.Invoice.Year == request.Year.Value);
            if (request.Month.HasValue)
                filterQuery = filterQuery.Where(r => r.Invoice.Month == request.Month.Value);
            if (request.Status.HasValue)
            {
                // Status and type are compared through their stored codes, so the enum value is
                // converted with EnumEncoding.GetCode before the query.
                var statusCode = EnumEncoding.GetCode(request.Status.Value);
                filterQuery = filterQuery.Where(r => r.ReceiptStatusCode == statusCode);
            }
            if (request.Type.HasValue)
            {
                var typeCode = EnumEncoding.GetCode(request.Type.Value);
                filterQuery = filterQuery.Where(r => r.TypeCode == typeCode);
            }

            // Make query
            var items = await addIncludes(filterQuery)
                .OrderByDescending(r => r.CreationDateUtc)
                .Skip(request.Offset)
                .Take(request.Limit)
                .ToListAsync();
            // The total is counted on filterQuery without includes. TresholdCountAsync also
            // receives the page's item count and the config's threshold and hide flag.
            var count = await filterQuery.TresholdCountAsync(totalsConfig.Value.HideReceiptPaginationTotalTreshold,
                request, items.Count, totalsConfig.Value.HideReceiptPaginationTotal);
            return new PaginatedSearchResponse<Receipt>(items, count);
        }

        /// <summary>
        /// With saveChanges set to false the receipt is only tracked until the caller saves.
        /// </summary>
        public async Task<Receipt> CreateAsync(ReceiptStatus status, ReceiptTypes type, ReceiptGatewayTypes gateway,
            string? gatewayReceiptId, string? gatewayCompanyId, string cityServiceCode, int invoiceId,
            string? flowMessage = null, string? cityCnae = null, string? pdfStorageId = null, string? xmlStorageId = null,
            ReceiptPendingActionTypes? pendingAction = null, DateTime? issuedDate = null, bool saveChanges = true)
        {
            // Each DateTimeOffset.Now call is made separately. IssueDate is built from the
            // DateTime's Kind: a Utc value gets offset zero, while a Local or Unspecified value
            // gets the server's local offset.
            var receipt = new Receipt
            {
                Id = Guid.NewGuid(),
                CityCnae = cityCnae,
                CreationDate = DateTimeOffset.Now,
                UpdateDate = DateTimeOffset.Now,
                FlowMessage = flowMessage,
                GatewayCompanyKey = gatewayCompanyId,
                GatewayReceiptKey = gatewayReceiptId,
                InvoiceId = invoiceId,
                PdfStorageId = pdfStorageId,
                XmlStorageId = xmlStorageId,
                ReceiptGateway = gateway,
                ReceiptStatus = status,
                PendingAction = pendingAction,
                Type = type,
                CityServiceCode = cityServiceCode,
                IssueDate = issuedDate.HasValue ? new DateTimeOffset(issuedDate.Value) : null
            };

            dbContext.Receipts.Add(receipt);
            if (saveChanges)
                await dbContext.SaveChangesAsync();
            return receipt;
        }
    }
}
