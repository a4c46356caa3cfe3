using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// Order event summary model
    /// </summary>
    public class OrderEventSummary
    {
        /// <summary>
        /// Event identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public OrderEventTypes Type { get; set; }

        /// <summary>
        /// Action reason
        /// </summary>
        public OrderActionReasons? ActionReason { get; set; }

        /// <summary>
        /// Unlock reason
        /// </summary>
        public OrderUnlockReasons? UnlockReason { get; set; }

        /// <summary>
        /// Event description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Date of the event
        /// </summary>
        public DateTimeOffset Date { get; set; }
    }
}
