/*
 * Pairs one agent id with the Roles values assigned to it.
 */
using FendaVan.Servicos.Api.Authorization;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Authorization
{
    public class AgentRoleModel
    {
        public Guid AgentId { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
    }
}
