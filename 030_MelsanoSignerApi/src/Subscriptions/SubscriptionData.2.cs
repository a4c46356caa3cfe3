/*
 * Subscription payload with a required Name, which is virtual so subclasses can override it, and
 * an optional Identifier.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Subscriptions {
    public class SubscriptionData {
        [Required]
        public virtual string Name { get; set; }
        public string Identifier { get; set; }
    }
}
