/*
 * Carries a nullable list of agent Guids for a bulk lookup.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Agents
{
    public class AgentBulkLookupRequest
    {
        public List<Guid>? Ids { get; set; }
    }
}
