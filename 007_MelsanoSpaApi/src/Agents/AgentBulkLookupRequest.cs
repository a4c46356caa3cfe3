/*
 * Carries the list of agent identifiers to resolve in one bulk lookup.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Agents
{
    public class AgentBulkLookupRequest
    {
        public List<Guid> Ids { get; set; }
    }
}
