/*
 * Pairs an agent identifier with a set of roles of a caller-chosen role type.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Authorization
{
    public class AgentRoleModel<TRoles>
    {
        public Guid AgentId { get; set; }
        public IEnumerable<TRoles> Roles { get; set; }
    }
}
