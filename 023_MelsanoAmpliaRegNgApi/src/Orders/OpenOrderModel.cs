/*
 * Plain settable data model for an open order: its number, status, optional confirmation deadline,
 * holder summary and lock flag.
 */
using Melsano.AmpliaRegNg.Api.Holders;
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OpenOrderModel
    {
        public string Number { get; set; }
        public OrderStatus Status { get; set; }
        /// <summary>
        /// Nullable, so an order can carry no confirmation deadline.
        /// </summary>
        public DateTimeOffset? ConfirmationDateLimit { get; set; }
        public HolderSummary Holder { get; set; }
        public bool IsLocked { get; set; }
    }
}
