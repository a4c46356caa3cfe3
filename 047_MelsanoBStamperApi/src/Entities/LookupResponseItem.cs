/*
 * Returns an entity's kind and Guid together with a Name that may be null.
 */
using System;

namespace Melsano.BStamper.Api.Entities
{
    public class LookupResponseItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
        public string? Name { get; set; }
    }
}
