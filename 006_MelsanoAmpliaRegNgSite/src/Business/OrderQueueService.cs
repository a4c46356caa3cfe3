/*
 * Gives a caller the next pending order from the confirmation queue, assigns it to that user, sets
 * it to Reading and records a start event. One semaphore per service instance lets callers through
 * one at a time, and the database concurrency check catches clashes with other writers. On a clash
 * the unsaved entities are detached and the queue is queried again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public class OrderQueueService
    {
        private readonly ILogger<OrderQueueService> logger;
        private readonly IOptions<OrderConfig> orderConfig;
        private readonly ITimeProvider timeProvider;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        /// <summary>
        /// Initial count 1, so at most one caller per instance runs the loop at a time; it does not
        /// coordinate other instances or processes.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public OrderQueueService(ILogger<OrderQueueService> logger,
            IOptions<OrderConfig> orderConfig,
            ITimeProvider timeProvider,
            IOptions<AppGeneralConfig> appGeneralConfig)
        {
            this.logger = logger;
            this.orderConfig = orderConfig;
            this.timeProvider = timeProvider;
            this.appGeneralConfig = appGeneralConfig;
        }

        /// <summary>
        /// Find the next eligible pending order in the agent's queue and start confirmation on it.
        /// Returns the started order, or null if no eligible order exists.
        /// Concurrent callers serialize here; a caller that loses the race to another one
        /// is detected via DbUpdateConcurrencyException and tries the next order.
        /// </summary>
        public async Task<Order> StartConfirmationFromQueueAsync(User user, IOrderService orderService,
            IEntitiesRepository entitiesRepository, Authority authority = null)
        {
            await semaphore.WaitAsync();
            try
            {
                bool raceLost;
                Order order;
                do
                {
                    // Reset on each pass, so only a failed save makes the loop run again.
                    raceLost = false;

                    var ordersQuery = orderService.GetFromConfirmationQueue(startConfirmation: true, authority: authority);
                    order = await ordersQuery.FirstOrDefaultAsync();
                    // An empty queue ends the loop, and the method returns null.
                    if (order == null)
                        break;

                    // These changes and the event below are only staged on tracked entities until
                    // the single save call persists them together.
                    order.ConfirmationAgentId = user.Id;
                    await orderService.SetStatusAsync(order, OrderStatus.Reading);

                    var (ev, evd) = entitiesRepository.AddEvent(user, EventTypes.StartOrder, order,
                        data: new EventData { OrderFromQueue = true });

                    try
                    {
                        await orderService.UpdateAndSaveOrderAsync(order);
                    }
                    catch (DbUpdateConcurrencyException ex)
                    {
                        raceLost = true;
                        logger.LogInformation(ex, "Lost race to allocate order {OrderId}", order.Id);
                        // Detaching the order, event and event data drops their unsaved changes
                        // from the context, so the next pass's save does not carry them.
                        entitiesRepository.Context.SetDetached(order);
                        entitiesRepository.Context.SetDetached(ev);
                        entitiesRepository.Context.SetDetached(evd);
                    }
                } while (raceLost);

                return order;
            }
            finally
            {
                // Released in finally, so a thrown exception cannot leave the semaphore held and
                // block later callers.
                semaphore.Release();
            }
        }
    }
}
