/*
 * Names an agent by id and the RootRoles values for it.
 */
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Authorization
{
    public class UpdateRootRolesRequest
    {
        public Guid AgentId { get; set; }
        public IEnumerable<RootRoles> Roles { get; set; }
    }
}
