/*
 * Reads and creates receipt rows through the EF Core context, mostly looking them up by id, by
 * invoice or by gateway key, plus a filtered, paged search. Most reads go through addIncludes,
 * which bypasses global query filters and loads the invoice, its subscription and the
 * subscription's owner with each receipt. Enum values such as status, type and gateway are turned
 * into stored codes with EnumEncoding.GetCode before they are compared with columns. CreateAsync
 * can leave the new row unsaved so a caller can commit it with other changes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Receipts;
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
        /// <summary>
        /// The options object is kept rather than its Value, and each paged search reads the count
        /// threshold and hide flag from it.
        /// </summary>
        private readonly IOptions<Configuration.TotalsConfig> totalsConfig;

        public ReceiptRepository(AppDbContext dbContext, ExceptionBuilder exception, IOptions<Configuration.TotalsConfig> totalsConfig)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.totalsConfig = totalsConfig;
        }

        /// <summary>
        /// Shared by the id, invoice and paged lookups. IgnoreQueryFilters means rows that the
        /// context's global filters would normally hide are still returned. The Include chain loads
        /// Invoice, then Invoice.Subscription, then Subscription.Owner.
        /// </summary>
        private IQueryable<Receipt> addIncludes(IQueryable<Receipt> query)
        {
            return query
                .IgnoreQueryFilters()
                .Include(r => r.Invoice)
                    .ThenInclude(i => i.Subscription)
                        .ThenInclude(s => s.Owner);
        }

        /// <summary>
        /// Unlike the other lookups, a missing id does not yield null. It throws the API error
        /// built for ReceiptNotFound.
        /// </summary>
        public async Task<Receipt> SelectByIdAsync(Guid id)
        {
            var query = dbContext.Receipts
                .Where(r => r.Id == id);

            var entity = await addIncludes(query).FirstOrDefaultAsync();
            
            return entity ?? throw exception.Api(ErrorCodes.ReceiptNotFound);
        }

        /// <summary>
        /// Gives every receipt of the invoice, oldest first. An invoice with no receipts gives an
        /// empty list.
        /// </summary>
        public async Task<List<Receipt>> SelectByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts
                .Where(r => r.InvoiceId == invoiceId);

            var entities = await addIncludes(query)
                .OrderBy(r => r.CreationDateUtc)
                .ToListAsync();

            return entities;
        }

        /// <summary>
        /// Descending creation order plus FirstOrDefault picks the newest receipt of any status, or
        /// null when the invoice has none.
        /// </summary>
        public async Task<Receipt?> SelectMostRecentByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts
                .Where(r => r.InvoiceId == invoiceId);

            var entities = await addIncludes(query)
                .OrderByDescending(r => r.CreationDateUtc)
                .FirstOrDefaultAsync();

            return entities;
        }

        /// <summary>
        /// Same as the newest-receipt lookup, but only rows whose status code equals the code of
        /// ReceiptStatus.Issued are considered.
        /// </summary>
        public async Task<Receipt?> SelectIssuedReceiptByInvoiceIdAsync(int invoiceId)
        {
            var query = dbContext.Receipts
                .Where(r => r.InvoiceId == invoiceId && r.ReceiptStatusCode == EnumEncoding.GetCode(ReceiptStatus.Issued));

            var entities = await addIncludes(query)
                .OrderByDescending(r => r.CreationDateUtc)
                .FirstOrDefaultAsync();

            return entities;
        }


        /// <summary>
        /// Matches on both the gateway's code and its receipt key, so the same key under another
        /// gateway does not match. This query skips addIncludes, so global query filters apply and
        /// no navigation properties are loaded.
        /// </summary>
        public async Task<Receipt?> SelectByGatewayKeyAsync(ReceiptGatewayTypes gateway, string gatewayId)
        {
            var gatewayCode = EnumEncoding.GetCode(gateway);
            var entities = await dbContext.Receipts
                .FirstOrDefaultAsync(r => r.GatewayReceiptKey == gatewayId && r.ReceiptGatewayCode == gatewayCode);

            return entities;
        }

        /// <summary>
        /// Each optional criterion narrows the query only when it has a value. For example,
        /// Year=2023 with Status set filters on both, and a request with nothing set matches every
        /// receipt the filters allow.
        /// </summary>
        public async Task<PaginatedSearchResponse<Receipt>> SelectPaginatedAsync(ReceiptsSearchRequest request)
        {
            var filterQuery = dbContext.Receipts.AsQueryable();

            if (request.SubscriptionId.HasValue)
            {
                filterQuery = filterQuery.Where(r => r.Invoice.SubscriptionId == request.SubscriptionId.Value);
            }

            if (request.Year.HasValue)
            {
                filterQuery = filterQuery.Where(r => r.Invoice.Year == request.Year.Value);
            }

            if (request.Month.HasValue)
            {
                filterQuery = filterQuery.Where(r => r.Invoice.Month == request.Month.Value);
            }

            if (request.Status.HasValue)
            {
                var statusCode = EnumEncoding.GetCode(request.Status.Value);
                filterQuery = filterQuery.Where(r => r.ReceiptStatusCode == statusCode);
            }

            if (request.Type.HasValue)
            {
                var typeCode = EnumEncoding.GetCode(request.Type.Value);
                filterQuery = filterQuery.Where(r => r.TypeCode == typeCode);
            }

            // The page is taken from the newest receipts down: Offset rows are skipped and at most
            // Limit rows are returned.
            var query = addIncludes(filterQuery)
                .OrderByDescending(r => r.CreationDateUtc)
                .Skip(request.Offset)
                .Take(request.Limit);

            var items = await query.ToListAsync();

            // The count is run on filterQuery, which has no includes, ordering or paging. The
            // threshold, the request, the number of items on this page and the hide flag are all
            // handed to TresholdCountAsync to produce the total.
            var totalCount = await filterQuery.TresholdCountAsync(totalsConfig.Value.HideReceiptPaginationTotalTreshold, request, items.Count, totalsConfig.Value.HideReceiptPaginationTotal);

            return new PaginatedSearchResponse<Receipt>(items, totalCount);
        }

        public async Task<Receipt> CreateAsync(ReceiptStatus status, ReceiptTypes type, ReceiptGatewayTypes gateway, 
            string gatewayReceiptId, string gatewayCompanyId, string cityServiceCode, int invoiceId, string? flowMessage = null, string? cityCnae = null,
            string? pdfStorageId = null, string? xmlStorageId = null, ReceiptPendingActionTypes? pendingAction = null, DateTime? issuedDate = null, bool saveChanges = true)
        {
            // A new Guid is used as the id. IssueDate converts the DateTime through its Kind: a
            // Utc value gets a zero offset, while a Local or Unspecified value gets the machine's
            // local offset.
            var receipt = new Receipt()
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
                IssueDate = issuedDate.HasValue ? new DateTimeOffset(issuedDate.Value) : null,
            };

            dbContext.Receipts.Add(receipt);

            // With saveChanges false the receipt is only tracked by the context. It reaches the
            // database when the caller later calls SaveChangesAsync on the same context.
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }

            return receipt;
        }
    }
}
