/*
 * One looked-up entity: its type and Guid together with the resolved name.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.Spa.Api.Entities 
{
    public class LookupResponseItem<TEntityTypes>
    {
        public TEntityTypes Type { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
