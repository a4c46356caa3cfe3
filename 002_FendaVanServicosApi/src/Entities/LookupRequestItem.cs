/*
 * Asks for one entity, identified by its type and ID.
 */
using System;

namespace FendaVan.Servicos.Api.Entities
{
    public class LookupRequestItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
    }
}
