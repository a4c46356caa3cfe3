/*
 * Loads and creates Invoice entities for subscriptions through the shared AppDbContext, and picks
 * a gateway invoice out of an invoice's already-loaded list. Most lookups start from
 * selectInvoices so totals and subscription come along, then add whichever related collections the
 * caller needs. Create only stages a new invoice in the context and the caller must save it. The
 * gateway helpers read only the GatewayInvoices already on the invoice, so it should come from a
 * query that included them.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

public class InvoiceRepository(
  AppDbContext dbContext,
  ModelConverter modelConverter,
  ExceptionBuilder exception,
  ITimeService timeService,
  IOptions<GeneralConfig> generalConfig
)
{
  private readonly AppDbContext dbContext = dbContext;
  private readonly ModelConverter mc = modelConverter;
  private readonly ExceptionBuilder exception = exception;
  private readonly ITimeService timeService = timeService;
  private readonly IOptions<GeneralConfig> generalConfig = generalConfig;

  /// <summary>
  /// Base query shared by most lookups, eager-loading InvoiceTotals and Subscription; callers chain
  /// further Include calls onto it.
  /// </summary>
  private IQueryable<Invoice> selectInvoices() => dbContext.Invoices.Include(i => i.InvoiceTotals).Include(i => i.Subscription);

  public async Task<Invoice> SelectByIdAsync(int id)
  {
    Invoice? c = await selectInvoices().FirstOrDefaultAsync(i => i.Id == id);
    // A missing id becomes an API error with InvoiceNotFound rather than a null result.
    return c ?? throw exception.Api(ErrorCodes.InvoiceNotFound);
  }

  public async Task<List<Invoice>> SelectByIdsWithGatewayInvoicesAsync(List<int> ids)
  {
    // Ids with no matching row are simply absent from the list; the order is not set here.
    return await selectInvoices().Include(i => i.GatewayInvoices).Where(i => ids.Contains(i.Id)).ToListAsync();
  }

  public async Task<Invoice> SelectByIdWithGatewayInvoicesAsync(int id)
  {
    // FirstAsync throws InvalidOperationException when the id is missing, unlike SelectByIdAsync,
    // which raises the InvoiceNotFound API error.
    return await selectInvoices().Include(i => i.GatewayInvoices).FirstAsync(i => i.Id == id);
  }

  public async Task<Invoice> SelectByIdWithGatewayInvoicesAndOwnerAsync(int id)
  {
    // Starts from dbContext.Invoices rather than selectInvoices, so InvoiceTotals are not loaded
    // here.
    return await dbContext.Invoices.Include(i => i.Subscription).ThenInclude(s => s.Owner).Include(i => i.GatewayInvoices).FirstAsync(i => i.Id == id);
  }

  public async Task<Invoice> SelectWithPaymentsByIdAsync(int id)
  {
    Invoice? c = await selectInvoices().Include(i => i.Payments).Include(i => i.GatewayInvoices).FirstOrDefaultAsync(i => i.Id == id);
    return c ?? throw exception.Api(ErrorCodes.InvoiceNotFound);
  }

  public async Task<Invoice> SelectWithReceiptsByIdAsync(int id)
  {
    Invoice? c = await selectInvoices().Include(i => i.Receipts).FirstOrDefaultAsync(i => i.Id == id);
    return c ?? throw exception.Api(ErrorCodes.InvoiceNotFound);
  }

  public async Task<Invoice> SelectInvoiceByIdWithOwnerAsync(int id)
  {
    return await selectInvoices().Include(i => i.Subscription).ThenInclude(s => s.Owner).FirstAsync(i => i.Id == id);
  }

  public async Task<List<Invoice>> SelectClosedInvoicesAsync(Guid subId)
  {
      // Status is stored as an encoded code string, so the enum is converted before the query and
      // compared with StatusCode.
      string closedCode = EnumEncoding.GetCode(InvoiceStatus.Closed);
      return await selectInvoices().Where(i => i.SubscriptionId == subId && i.StatusCode == closedCode).ToListAsync();
  }

  public async Task<Invoice?> SelectByDateAndSubscriptionAsync(int year, int month, Guid subId, bool includeGatewayInvoices = false)
  {
    var query = selectInvoices();

    if (includeGatewayInvoices)
    {
      query = query.Include(i => i.GatewayInvoices);
    }

    // Returns null when the subscription has no invoice for that year and month.
    var first = await query.Where(i => i.SubscriptionId == subId && i.Month == month && i.Year == year).FirstOrDefaultAsync();

    return first;
  }

  public async Task<PaginatedSearchResponse<InvoiceModel>> SelectPaginatedAsync(Guid subId, PaginatedSearchParams searchParams)
  {
    // Ordering by Id in the requested direction gives the paging a fixed order.
    IQueryable<Invoice> query = dbContext.Invoices.Where(i => i.SubscriptionId == subId).OrderBy(i => i.Id, searchParams.Order);
    // The count runs on the unpaged query, so it is the subscription's total. For example, with 45
    // invoices, Offset 20 and Limit 10, count is 45 and the rows are the 21st to 30th.
    int count = await query.CountAsync();
    List<Invoice> list = await query.Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
    // The Select is lazy, so each enumeration of rows calls ToModel again.
    IEnumerable<InvoiceModel> rows = list.Select(i => mc.ToModel(i));
    return new PaginatedSearchResponse<InvoiceModel>(rows, count);
  }

  public Invoice Create(int year, int month, Subscription subscription)
  {
    var invoice = new Invoice
    {
      Month = month,
      Year = year,
      SubscriptionId = subscription.Id,
      Subscription = subscription,
      Status = InvoiceStatus.Open,
      GatewayInvoices = []
    };
    // Only tracked as Added; the row is written when the caller saves the context.
    dbContext.Invoices.Add(invoice);
    return invoice;
  }

  public GatewayInvoice? GetActiveGatewayInvoice(Invoice invoice)
  {

    // Today is taken in the configured default time zone, so the due-date check uses that zone's
    // calendar day.
    var now = timeService.GetDateNow().ToDefaultTimeZone(generalConfig); 
    // Picks the newest gateway invoice still due today or later. On the 10th, one due on the 10th
    // qualifies but one due on the 9th does not. A null collection or no match gives null.
    var gi = invoice.GatewayInvoices?.OrderByDescending(gi => gi.CreationDate)?.FirstOrDefault(gi => gi.DueDate.Date >= now.Date);
   
    return gi;
  }

  public GatewayInvoice? GetPendingGatewayInvoice(Invoice invoice)
  {
    var now = timeService.GetDateNow().ToDefaultTimeZone(generalConfig);
   
    // Same rule as GetActiveGatewayInvoice, further limited to Pending status, so it can return
    // null even when an active one exists.
    var gi = invoice.GatewayInvoices?.OrderByDescending(gi => gi.CreationDate)?.FirstOrDefault(gi => gi.DueDate.Date >= now.Date && gi.Status == GatewayInvoiceStatus.Pending);

    return gi;
  }
}
