/*
 * Sets the Roles list for the agent given by AgentId.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Authorization
{
    public class UpdateRolesRequest
    {
        public Guid AgentId { get; set; }

        public IEnumerable<Roles> Roles { get; set; }
    }
}
