/*
 * Assigns the first order from the video-identification queue to a validating user. It sets the
 * order to WaitingValidation, adds an OrderStartValidation event, and saves. A
 * DbUpdateConcurrencyException on save means the row changed under another writer. In that case
 * the tracked entities are detached and the queue is queried again, until a save succeeds or the
 * queue is empty. It returns null when no order is queued.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business;

public class OrderValidationQueueService
{
    private readonly ILogger<OrderValidationQueueService> logger;

    /// <summary>
    /// With a count of 1, only one caller of this instance can run the allocation loop at a time.
    /// It does not coordinate with other instances or processes, which is why the concurrency
    /// exception is still handled.
    /// </summary>
    private readonly SemaphoreSlim semaphore;

    public OrderValidationQueueService(ILogger<OrderValidationQueueService> logger)
    {
        this.logger = logger;
        semaphore = new SemaphoreSlim(1);
    }

    public async Task<Order> StartValidationFromQueueAsync(User user, IOrderService orderService, IEntitiesRepository entitiesRepository, Authority authority = null)
    {
        await semaphore.WaitAsync();
        try
        {
            Order order;
            bool raceLost;
            do
            {
                raceLost = false;
                var queueQuery = entitiesRepository.Context.Orders.FromVideoIdentificationQueue(authority);
                // A null order leaves raceLost false, so the loop ends and null is returned.
                order = await queueQuery.FirstOrDefaultAsync();
                if (order != null)
                {
                    order.ValidationAgentId = user.Id;
                    await orderService.SetStatusAsync(order, OrderStatus.WaitingValidation, false);
                    var (ev, evd) = entitiesRepository.AddEvent(user, EventTypes.OrderStartValidation, order, null,
                        new EventData { OrderFromQueue = true }
                    );
                    try
                    {
                        await orderService.UpdateAndSaveOrderAsync(order);
                    }
                    catch (DbUpdateConcurrencyException ex)
                    {
                        raceLost = true;
                        logger.LogInformation(ex, "Lost race to allocate order {OrderId}", order.Id);
                        // Detaching the order, the event and its data stops them from being saved
                        // again with later changes. It also lets the next query load the order
                        // afresh instead of reusing the stale tracked copy.
                        entitiesRepository.Context.SetDetached(order);
                        entitiesRepository.Context.SetDetached(ev);
                        entitiesRepository.Context.SetDetached(evd);
                    }
                }
            } while (raceLost);
            return order;
        }
        finally
        {
            // Releasing in finally keeps an exception from blocking every later caller.
            semaphore.Release();
        }
    }
}
