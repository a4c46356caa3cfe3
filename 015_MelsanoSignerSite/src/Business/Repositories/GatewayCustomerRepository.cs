/*
 * Reads and creates GatewayCustomer rows, which link a subscription to a customer record at a
 * payment gateway. Gateway-specific lookups share selectBySubscriptionAndGatewayAsync, which
 * resolves the gateway, falling back to the configured default, and the account key from the
 * settings provider. Callers then add their own includes and take the first row. Gateways are
 * matched by their EnumEncoding code, and CreateAsync only tracks a new row, so the caller must
 * save the context.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class GatewayCustomerRepository
{
  private readonly AppDbContext dbContext;
  private readonly ExceptionBuilder exception;
  private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;

  public GatewayCustomerRepository(AppDbContext dbContext, ExceptionBuilder exception,
    IPaymentGatewaySettingsProvider paymentGatewaySettings)
  {
    this.dbContext = dbContext;
    this.exception = exception;
    this.paymentGatewaySettings = paymentGatewaySettings;
  }

  /// <summary>
  /// Every query here loads the Subscription navigation through this helper.
  /// </summary>
  private IQueryable<GatewayCustomer> addIncludes(IQueryable<GatewayCustomer> query)
  {
    return query.Include(d => d.Subscription);
  }

  /// <summary>
  /// Rows stamped with the current account key and rows with no key both match, and ordering by the
  /// null test puts keyed rows first, since false sorts before true. Example: for a subscription
  /// with one row keyed to the current account and one unkeyed row, the keyed row comes first. The
  /// query is only built here and runs when the caller executes it.
  /// </summary>
  private IQueryable<GatewayCustomer> selectBySubscriptionAndGatewayAsync(Guid subscriptionId,
    PaymentGatewayTypes? paymentGateway = null)
  {
    var gateway = paymentGateway ?? paymentGatewaySettings.Get().General.Gateway;

    var paymentGatewayCode = EnumEncoding.GetCode(gateway);
    var accountKey = paymentGatewaySettings.Get().GetAccountKey(gateway);

    var query = dbContext.GatewayCustomers
      .Where(d => d.SubscriptionId == subscriptionId
        && d.PaymentGatewayCode == paymentGatewayCode
        && (d.GatewayAccountKey == null || d.GatewayAccountKey == accountKey))
      .OrderBy(d => d.GatewayAccountKey == null);

    return addIncludes(query);
  }


  public async Task<GatewayCustomer> SelectByIdAsync(Guid id)
  {
    var query = dbContext.GatewayCustomers.Where(d => d.Id == id);
    var customer = await addIncludes(query).FirstOrDefaultAsync();
    // A missing id becomes an API error that carries the id, while the subscription lookups below
    // return null instead.
    return customer ?? throw exception.Api(ErrorCodes.GatewayCustomerDoesNotExist, new { id });
  }

  public async Task<List<GatewayCustomer>> SelectBySubscriptionIdAsync(Guid subscriptionId)
  {
    var query = dbContext.GatewayCustomers.Where(d => d.SubscriptionId == subscriptionId);
    return await addIncludes(query).ToListAsync();
  }

  public async Task<GatewayCustomer> SelectBySubscriptionAndGatewayAsync(Guid subscriptionId)
  {
    var customer = await selectBySubscriptionAndGatewayAsync(subscriptionId)
      .FirstOrDefaultAsync();

    return customer;
  }

  public async Task<GatewayCustomer> SelectBySubscriptionAndGatewayWithCreditcardsAsync(Guid subscriptionId,
    PaymentGatewayTypes? paymentGateway = null)
  {
    var customer = await selectBySubscriptionAndGatewayAsync(subscriptionId, paymentGateway)
      .Include(c => c.Creditcards)
      .FirstOrDefaultAsync();

    return customer;
  }

  public async Task<GatewayCustomer> SelectBySubscriptionAndGatewayWithSelectedCreditcardAsync(Guid subscriptionId,
    PaymentGatewayTypes? paymentGateway = null)
  {
    var customer = await selectBySubscriptionAndGatewayAsync(subscriptionId, paymentGateway)
      .Include(c => c.SelectedCreditcard)
      .FirstOrDefaultAsync();

    return customer;
  }

  /// <summary>
  /// Picks an unkeyed customer that already has a gateway-side key. Ordering by Id makes the choice
  /// repeatable for the same data, and null comes back when none exist.
  /// </summary>
  public async Task<GatewayCustomer> SelectAnyWithoutAccountAsync(PaymentGatewayTypes paymentGateway)
  {
    var paymentGatewayCode = EnumEncoding.GetCode(paymentGateway);

    var customer = await dbContext.GatewayCustomers
      .Where(c => c.PaymentGatewayCode == paymentGatewayCode
        && c.GatewayAccountKey == null
        && c.GatewayCustomerKey != null)
      .OrderBy(c => c.Id)
      .FirstOrDefaultAsync();

    return customer;
  }

  public async Task<GatewayCustomer> CreateAsync(PaymentGatewayTypes paymentGateway,
    Guid subscriptionId, string? gatewayCustomerKey = null)
  {
    var customer = new GatewayCustomer
    {
      Id = Guid.NewGuid(),
      GatewayCustomerKey = gatewayCustomerKey,
      PaymentGateway = paymentGateway,
      SubscriptionId = subscriptionId,
      GatewayAccountKey = paymentGatewaySettings.Get().GetAccountKey(paymentGateway),
    };

    // This only tracks the entity, and nothing is written until the caller saves the context.
    await dbContext.GatewayCustomers.AddAsync(customer);

    return customer;
  }
}
