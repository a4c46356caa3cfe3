/*
 * Base subscription entity with an id, an optional parent subscription id and a deleted flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Spa.Engine.Entities
{
    public class EngineSubscription
    {
        public Guid Id { get; set; }

        public Guid? ParentSubscriptionId { get; set; }

        public bool IsDeleted { get; set; }
    }
}
