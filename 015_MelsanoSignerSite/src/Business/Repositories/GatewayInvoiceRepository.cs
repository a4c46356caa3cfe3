/*
 * Reads, creates and counts GatewayInvoice rows, the gateway-side charges behind an Invoice.
 * Lookups load the billing plan and the invoice with its subscription and owner, and they throw an
 * API error when nothing matches. The counting and selection methods split a gateway's open
 * invoices into those under one account key and those under any other key or none. Here, open
 * means a status outside FinalStatuses.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

#nullable disable
namespace Melsano.Signer.Site.Business.Repositories;

public class GatewayInvoiceRepository
{
  private readonly AppDbContext dbContext;
  private readonly ModelConverter mc;
  private readonly ExceptionBuilder exception;
  /// <summary>
  /// These are the statuses at which an invoice stops counting as open, including the refund and
  /// chargeback states. Pending is not among them, so newly created invoices count as open.
  /// </summary>
  public static readonly IReadOnlyList<GatewayInvoiceStatus> FinalStatuses = [
    GatewayInvoiceStatus.Paid,
    GatewayInvoiceStatus.Deleted,
    GatewayInvoiceStatus.Refunded,
    GatewayInvoiceStatus.Received,
    GatewayInvoiceStatus.PendingRefund,
    GatewayInvoiceStatus.RefundRequested,
    GatewayInvoiceStatus.ChargebackDemanded,
    GatewayInvoiceStatus.Chargeback,
    GatewayInvoiceStatus.ChargebackDispute
  ];

  public GatewayInvoiceRepository(AppDbContext dbContext, ModelConverter mc, ExceptionBuilder exception)
  {
    this.dbContext = dbContext;
    this.mc = mc;
    this.exception = exception;
  }

  /// <summary>
  /// The Invoice, then its Subscription, then the subscription's Owner load as one chain, so
  /// callers can read the owner without another query.
  /// </summary>
  private IQueryable<GatewayInvoice> addIncludes(IQueryable<GatewayInvoice> query)
  {
    return query.Include(b => b.BillingPlan)
        .Include(i => i.Invoice)
        .ThenInclude(i => i.Subscription)
        .ThenInclude(s => s.Owner);
  }

  public async Task<GatewayInvoice> SelectByIdAsync(Guid id)
  {
    var query = dbContext.GatewayInvoices.Where(i => i.Id == id);
    var gatewayInvoice = await addIncludes(query).FirstOrDefaultAsync();

    return gatewayInvoice ?? throw exception.Api(ErrorCodes.InvoiceDoesNotExist);
  }

  public async Task<GatewayInvoice> SelectByGatewayKeyAsync(PaymentGatewayTypes paymentGateway, string gatewayKey)
  {
    var paymentGatewayCode = EnumEncoding.GetCode(paymentGateway);
    // Both the gateway code and the key must match, so equal keys under different gateways are
    // kept apart. If several rows match, the first one the database returns is used.
    var query = dbContext.GatewayInvoices.Where(i => i.GatewayInvoiceKey == gatewayKey && i.PaymentGatewayCode == paymentGatewayCode);
    var gatewayInvoice = await addIncludes(query).FirstOrDefaultAsync();

    return gatewayInvoice ?? throw exception.Api(ErrorCodes.InvoiceDoesNotExist);
  }

  /// <summary>
  /// With saveChanges false, the invoice is only tracked and the caller saves it, for example as
  /// part of a larger batch. New invoices always start as Pending.
  /// </summary>
  public async Task<GatewayInvoice> CreateAsync(decimal value, Invoice invoice, PaymentGatewayTypes paymentGateway, DateTime dueDate,
    string gatewayInvoiceKey, string gatewayAccountKey, string bankSlipDigitableLine, string bankSlipStorageId, string bankSlipMimeType, 
    string pixQrStorageId, string pixQrMimeType, string pixText, Guid? billingPlanId = null, bool saveChanges = true, decimal discount = 0m, decimal additionalCharges = 0m)
  {
    var gatewayInvoice = new GatewayInvoice
    {
      Id = Guid.NewGuid(),
      Value = value,
      BankSlipStorageId = bankSlipStorageId,
      CreationDate = DateTimeOffset.Now,
      UpdateDate = DateTimeOffset.Now,
      GatewayAccountKey = gatewayAccountKey,
      GatewayInvoiceKey = gatewayInvoiceKey,
      Invoice = invoice,
      DueDate = dueDate,
      PaymentGateway = paymentGateway,
      PixQrStorageId = pixQrStorageId,
      PixQrMimeType = pixQrMimeType,
      Status = GatewayInvoiceStatus.Pending,
      BankSlipDigitableLine = bankSlipDigitableLine,
      BankSlipMimeType = bankSlipMimeType,
      PixText = pixText,
      BillingPlanId = billingPlanId,
      Discount = discount,
      AdditionalCharges = additionalCharges
    };

    dbContext.GatewayInvoices.Add(gatewayInvoice);

    // With saveChanges true, the whole context is saved, including any other pending changes it
    // tracks.
    if (saveChanges)
      await dbContext.SaveChangesAsync();

    return gatewayInvoice;
  }

  public async Task<int> CountNonFinalForAccountAsync(PaymentGatewayTypes gateway, string accountKey)
  {
    var gatewayCode = EnumEncoding.GetCode(gateway);
    // The statuses are turned into their stored codes, so the filter compares the StatusCode
    // column against a plain list of values.
    var finalCodes = FinalStatuses.Select(st => EnumEncoding.GetCode(st)).ToList();
    return await dbContext.GatewayInvoices
      .CountAsync(i => i.PaymentGatewayCode == gatewayCode &&
                       !finalCodes.Contains(i.StatusCode) && i.GatewayAccountKey == accountKey);
  }

  public async Task<int> CountNonFinalOutsideAccountAsync(PaymentGatewayTypes gateway, string accountKey)
  {
    var gatewayCode = EnumEncoding.GetCode(gateway);
    var finalCodes = FinalStatuses.Select(st => EnumEncoding.GetCode(st)).ToList();
    // A null account key counts as outside the account. Example: with accountKey "A" and open
    // invoices keyed "A", "B" and null, CountNonFinalForAccountAsync returns 1 and this method
    // returns 2.
    return await dbContext.GatewayInvoices
      .CountAsync(i => i.PaymentGatewayCode == gatewayCode &&
                       !finalCodes.Contains(i.StatusCode) && (i.GatewayAccountKey == null || i.GatewayAccountKey != accountKey));
  }

  public async Task<GatewayInvoice> SelectAnyNonFinalOutsideAccountAsync(PaymentGatewayTypes gateway, string accountKey)
  {
    var gatewayCode = EnumEncoding.GetCode(gateway);
    var finalCodes = FinalStatuses.Select(st => EnumEncoding.GetCode(st)).ToList();
    // Only invoices that already have a gateway key qualify. The one with the earliest
    // CreationDateUtc is returned, or null when none match.
    return await dbContext.GatewayInvoices
      .Where(i => i.PaymentGatewayCode == gatewayCode &&
                  !finalCodes.Contains(i.StatusCode) && i.GatewayInvoiceKey != null && (i.GatewayAccountKey == null || i.GatewayAccountKey != accountKey))
      .OrderBy(i => i.CreationDateUtc)
      .FirstOrDefaultAsync();
  }
}
