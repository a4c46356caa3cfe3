/*
 * Subscription input with a required name and an optional alias.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public string? Name { get; set; }
        public string? Alias { get; set; }
    }
}
