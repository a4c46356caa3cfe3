/*
 * Base subscription shape with id, name, alias and an optional parent; every member but Id is
 * virtual, so derived models can override them.
 */
using System;

namespace Melsano.Spa.Api.Subscriptions 
{
    public class EngineSubscriptionModel
    {
        public Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Alias { get; set; }
        public virtual Guid? ParentSubscriptionId { get; set; }
    }
}
