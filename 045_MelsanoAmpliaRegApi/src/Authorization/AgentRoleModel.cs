/*
 * Lists the Roles values held by the agent given by AgentId.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Authorization
{
    public class AgentRoleModel
    {
        public Guid AgentId { get; set; }

        public IEnumerable<Roles> Roles { get; set; }
    }
}
