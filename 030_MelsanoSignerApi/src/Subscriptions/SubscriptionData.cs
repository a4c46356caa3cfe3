/*
 * Holds a subscription's name and identifier; only Name is marked required, and it is virtual.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Subscriptions
{
    public class SubscriptionData
    {
        [Required]
        public virtual string Name { get; set; }
        public string Identifier { get; set; }
    }
}
