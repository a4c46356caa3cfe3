/*
 * Names one entity to look up by its type and id.
 */
using System;

namespace Melsano.AmpliaReg.Api.Entities
{
    public class LookupRequestItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
    }
}
