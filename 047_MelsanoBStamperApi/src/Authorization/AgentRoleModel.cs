/*
 * Pairs an agent Guid with the Roles it holds; Roles may be null.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Authorization
{
    public class AgentRoleModel
    {
        public Guid AgentId { get; set; }
        public IEnumerable<Roles>? Roles { get; set; }
    }
}
