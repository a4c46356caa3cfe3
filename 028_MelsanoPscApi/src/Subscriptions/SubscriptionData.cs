/*
 * Creates a subscription with a required name and an optional alias.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public string Name { get; set; }

        public string Alias { get; set; }
    }
}
