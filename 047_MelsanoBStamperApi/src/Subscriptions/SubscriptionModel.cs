/*
 * Describes a subscription. ParentSubscriptionId is a nullable string, not a Guid like Id.
 */
using System;

namespace Melsano.BStamper.Api.Subscriptions
{
    public class SubscriptionModel
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? ParentSubscriptionId { get; set; }
    }
}
