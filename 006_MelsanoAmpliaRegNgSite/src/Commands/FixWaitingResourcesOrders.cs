/*
 * Command that loads every order, untracked and with its documentation collection, and hands each
 * in turn to the order service to set its wait-resource timestamp.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands
{
    [Command("fix-waiting-resources-orders", "Fix waiting resources orders")]
    public class FixWaitingResourcesOrders : ICommand
    {
        private readonly AppDbContext _dbContext;
        private readonly OrderService _orderService;
        private readonly ITimeProvider _timeProvider;

        public FixWaitingResourcesOrders(AppDbContext dbContext, OrderService orderService, ITimeProvider timeProvider)
        {
            _dbContext = dbContext; 
            _orderService = orderService;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// The argument list is not read, so the command always processes all orders.
        /// </summary>
        public async Task RunAsync(List<string> args)
        {
            // The whole orders table is read into memory in one query before any order is
            // processed.
            var orderList = await _dbContext.Orders
                .Include(x => x.DocumentationCollection)
                .AsNoTracking().ToListAsync();

            // Orders are awaited one at a time, never concurrently.
            foreach (var order in orderList)
            {
                await _orderService.SetWaitResourceTimeStampForOrder(order);
            }
        }
    }
}
