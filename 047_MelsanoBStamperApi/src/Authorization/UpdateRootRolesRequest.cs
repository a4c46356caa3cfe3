/*
 * Names an agent and the RootRoles to apply to it, in the same shape as UpdateRolesRequest.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class UpdateRootRolesRequest
    {
        public Guid AgentId { get; set; }
        public IEnumerable<RootRoles>? Roles { get; set; }
    }
}
