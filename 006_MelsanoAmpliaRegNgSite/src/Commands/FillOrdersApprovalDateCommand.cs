/*
 * Backfills a missing approval date on orders as a batch command: GetQuery selects orders with no
 * ApprovalDateUtc that show some sign of approval, and RunEntryAsync receives each selected order
 * and sets its ApprovalDate. The date comes from the earliest confirming status transition, else
 * the earliest issuance notification, else the max confirmation date.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands
{
    [Command("fill-orders-approval-date", "Fill orders approval date command")]
    public class FillOrdersApprovalDateCommand : BatchCommand<Order>
    {
        /// <summary>
        /// Status codes that count as approval; both full and partial confirmation qualify.
        /// </summary>
        List<string> approvedOrderStatusTransitionCodes = new List<string>()
        {
            EnumEncoding.GetCode(OrderStatus.Confirmed),
            EnumEncoding.GetCode(OrderStatus.PartiallyConfirmed),
        };

        /// <summary>
        /// Notification type codes that count as approval when no confirming transition exists.
        /// </summary>
        List<string> notificationIssuedCodes = new List<string>()
        {
            EnumEncoding.GetCode(NotificationTypes.Issuance),
        };

        public FillOrdersApprovalDateCommand(AppDbContext dbContext) : base(dbContext)
        {
        }
        protected override IQueryable<Order> GetQuery()
        {
            // Both collections are included because RunEntryAsync reads them in memory; without
            // the includes its fallbacks would see empty lists.
            return DbContext.Orders
                .Include(o => o.OrderStatusTransitions)
                .Include(o => o.Notifications)
                .Where(o =>
                o.ApprovalDateUtc == null &&
                (
                    o.OrderStatusTransitions.Any(ost => approvedOrderStatusTransitionCodes.Contains(ost.StatusCode)) ||
                    o.Notifications.Any(n => notificationIssuedCodes.Contains(n.TypeCode)) ||
                    o.MaxConfirmationDateUtc.HasValue));
        }

        protected override Task RunEntryAsync(Order order)
        {
            // Earliest matching transition wins, so an order confirmed twice takes the first date.
            var approvedOrderStatusTransition = order.OrderStatusTransitions
                .Where(ost => approvedOrderStatusTransitionCodes.Contains(ost.StatusCode))
                .OrderBy(ost => ost.Date)
                .FirstOrDefault();

            if (approvedOrderStatusTransition != null)
            {
                order.ApprovalDate = approvedOrderStatusTransition.Date;
            }
            else
            {
                // Ties on CreationDate keep the first notification that OrderBy returns.
                var issueNotification = order.Notifications
                    .Where(n => notificationIssuedCodes.Contains(n.TypeCode))
                    .OrderBy(n => n.CreationDate)
                    .FirstOrDefault();

                if (issueNotification != null)
                {
                    order.ApprovalDate = issueNotification.CreationDate;
                    Console.WriteLine("Order " + order.Number + " set approval date as issue notification date");
                }
                else
                {
                    // Reached when neither collection matches, so the order was selected through
                    // MaxConfirmationDateUtc having a value.
                    order.ApprovalDate = order.MaxConfirmationDate;
                    Console.WriteLine("Order " + order.Number + " set approval date as max confirmation date");
                }
            }

            // The work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
