/*
 * Describes subscription input; data annotation validation requires Name.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public string? Name { get; set; }
    }
}
