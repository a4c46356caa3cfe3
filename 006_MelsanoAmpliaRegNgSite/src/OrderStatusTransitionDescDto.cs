/*
 * Describes an order status change: a free-text log, an optional reason for pendency, decline or
 * revocation, and a reason description.
 */
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site
{
    public class OrderStatusTransitionDescDto
    {
        /// <summary>
        /// Log of reason for change
        /// </summary>
        public string Description { get; set; }
        public OrderPendencyReasons? PendencyReason { get; set; }
        public OrderDeclineReasons? DeclineReason { get; set; }
        public OrderRevocationReasons? RevocationReason { get; set; }
        public string ReasonDesc { get; set; }
    }
}
