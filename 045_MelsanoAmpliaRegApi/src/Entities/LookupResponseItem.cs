/*
 * Lookup result that pairs an entity's type and id with its name.
 */
using System;

namespace Melsano.AmpliaReg.Api.Entities
{
    public class LookupResponseItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
