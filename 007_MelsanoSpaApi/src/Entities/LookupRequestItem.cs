/*
 * Names one entity to look up by its type and Guid.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.Spa.Api.Entities 
{
    public class LookupRequestItem<TEntityTypes>
    {
        public TEntityTypes Type { get; set; }
        public Guid Id { get; set; }
    }
}
