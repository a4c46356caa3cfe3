/*
 * Names an agent and the Roles to apply to it; UpdateRootRolesRequest is the RootRoles
 * counterpart.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class UpdateRolesRequest
    {
        public Guid AgentId { get; set; }
        public IEnumerable<Roles>? Roles { get; set; }
    }
}
