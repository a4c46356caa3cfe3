/*
 * A required Name and an optional Alias.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public string Name { get; set; }

        public string Alias { get; set; }
    }
}
