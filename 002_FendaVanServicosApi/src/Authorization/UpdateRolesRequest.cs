/*
 * Names an agent by id and the Roles values to apply to it.
 */
using FendaVan.Servicos.Api.Authorization;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Authorization
{
    public class UpdateRolesRequest
    {
        public Guid AgentId { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
    }
}
