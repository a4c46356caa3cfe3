using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// Order action request
    /// </summary>
    public class OrderActionRequest
    {
        /// <summary>
        /// Action type
        /// </summary>
        [RequiredNonDefault]
        public OrderActionTypes Type { get; set; }

        /// <summary>
        /// Reason
        /// </summary>
        public OrderActionReasons? Reason { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
    }
}
