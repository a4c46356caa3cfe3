/*
 * Identifies one entity to look up by its EntityTypes kind and its Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.Entities
{
    public class LookupRequestItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
    }
}
