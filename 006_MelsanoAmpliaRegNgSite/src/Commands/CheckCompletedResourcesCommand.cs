/*
 * Re-checks every order in WaitingResources status. OrderService.OnResourceCompletedAsync updates
 * the order and may return a holder notification and an agent notification. An event then records
 * the status after the check and the changes are saved. One Hangfire notify job is enqueued per
 * returned notification, using its Id. The base loop commits per entry, so a failure undoes only
 * that order's pending changes.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("check-completed-resources", "Check completed resources")]
public partial class CheckCompletedResourcesCommand : BatchCommand<Order>
{
  private readonly OrderRepository orderRepository;
  private readonly OrderService orderService;
  private readonly EntitiesRepository entitiesRepository;
  private readonly IBackgroundJobClient backgroundJobClient;
  private readonly AppDbContext dbContext;
  
  public CheckCompletedResourcesCommand(
    AppDbContext dbContext,
    OrderRepository orderRepository,
    OrderService orderService,
    EntitiesRepository entitiesRepository,
    IBackgroundJobClient backgroundJobClient)
    : base(dbContext)
  {
    // The jobs below are queued inside RunEntryAsync, after the entry's changes are saved there.
    CommonArgs.SaveChangesStrategy = SaveChangesStrategies.OnEntry;
    this.dbContext = dbContext;
    this.orderRepository = orderRepository;
    this.orderService = orderService;
    this.entitiesRepository = entitiesRepository;
    this.backgroundJobClient = backgroundJobClient;
  }

  /// <summary>
  /// Orders still waiting for resources.
  /// </summary>
  protected override IQueryable<Order> GetQuery()
  {
    // Captured as a plain value before the filter is built. Orders that leave this status are not
    // selected on a later run.
    var waitingCode = OrderStatus.WaitingResources.GetCode();
    return DbContext.Orders.Where(o => o.StatusCode == waitingCode);
  }

  protected override async Task RunEntryAsync(Order order)
  {
    (Notification holderNotification, Notification agentNotification) = await orderService.OnResourceCompletedAsync(order);
    
    entitiesRepository.AddEvent(null, EventTypes.CheckCompletedOrder, order, $"Status after check: {order.Status}");
    
    // Saved before enqueuing, so if the save throws, no job is queued for this order.
    await dbContext.SaveChangesAsync();
    
    if (holderNotification != null)
    {
      // The job receives only the notification Id, not the object.
      backgroundJobClient.Enqueue<INotifyJob>(j => j.RunAsync(holderNotification.Id, JobCancellationToken.Null));
    }
    
    if (agentNotification != null)
    {
      backgroundJobClient.Enqueue<INotifyJob>(j => j.RunAsync(agentNotification.Id, JobCancellationToken.Null));
    }
  }
}
