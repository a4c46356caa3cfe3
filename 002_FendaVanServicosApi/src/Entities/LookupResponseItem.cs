/*
 * Answers a lookup item by pairing its type and ID with a name.
 */
using System;

namespace FendaVan.Servicos.Api.Entities
{
    public class LookupResponseItem
    {
        public EntityTypes Type { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
