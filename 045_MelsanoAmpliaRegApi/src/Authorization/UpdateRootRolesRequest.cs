/*
 * Sets the RootRoles list for the agent given by AgentId.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Authorization
{
    public class UpdateRootRolesRequest
    {
        public Guid AgentId { get; set; }
        public IEnumerable<RootRoles> Roles { get; set; }
    }
}
