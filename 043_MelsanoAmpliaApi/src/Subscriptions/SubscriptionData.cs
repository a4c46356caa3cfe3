/*
 * Input for a subscription: Name is required and Alias is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public string Name { get; set; }
        public string Alias { get; set; }
    }
}
