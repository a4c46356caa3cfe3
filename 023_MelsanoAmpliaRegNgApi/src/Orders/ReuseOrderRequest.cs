/*
 * Request to reuse an order, named by a required number of at most 50 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ReuseOrderRequest
    {
        [Required]
        [MaxLength(50)]
        public string ReusedOrderNumber { get; set; }
    }
}
