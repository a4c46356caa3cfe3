/*
 * Cancels the TCN for Brazilian orders already in canceled status whose TCN cancellation has not
 * started, with the holder loaded. An order goes to OrderService.CancelNorletraPSBioTcnAsync only
 * when its resolved PSBio operation is Enrollment, and the base loop saves after every order.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("cancel-canceled-orders-enrollment-tcn", "Cancel canceled orders enrollment tcn")]
public partial class CancelCanceledOrdersEnrollmentTcn : BatchCommand<BrazilOrder>
{
  private readonly AppDbContext dbContext;
  private readonly OrderService orderService;

  public CancelCanceledOrdersEnrollmentTcn(
    AppDbContext dbContext,
    OrderService orderService,
    EntitiesRepository entitiesRepository)
    : base(dbContext)
  {
    // With OnEntry, a failing order loses only its own pending changes, and earlier orders stay
    // saved.
    CommonArgs.SaveChangesStrategy = SaveChangesStrategies.OnEntry;
    this.orderService = orderService;
    this.dbContext = dbContext;
  }

  /// <summary>
  /// Canceled Brazilian orders whose TCN cancellation has not started.
  /// </summary>
  protected override IQueryable<BrazilOrder> GetQuery()
  {
    // Computed before the query is built, so the filter compares against a captured value.
    var canceledCode = OrderStatus.Canceled.GetCode();
    return dbContext.BrazilOrders.Include(o => o.Holder).Where(o => o.StatusCode == canceledCode && !o.TcnCancellationStarted);
  }

  protected override async Task RunEntryAsync(BrazilOrder order)
  {
    if (order.TcnCancellationStarted)
    {
      Console.WriteLine("Order " + order.Number + " TCN cancelation already started");
      return;
    }

    // A skipped order only logs a line. Since nothing is thrown, it still counts as succeeded in
    // the summary.
    if (order.GetResolvedNorletraPSBioOperation()!= NorletraPSBioOperationTypes.Enrollment)
    {
      Console.WriteLine("Order " + order.Number + " does not have resolved status enrollment");
      return;
    }

    await orderService.CancelNorletraPSBioTcnAsync(order, null, false);
  }
}
