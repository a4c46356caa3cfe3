/*
 * Holds agents keyed by Guid in a nullable dictionary, as the counterpart of
 * AgentBulkLookupRequest.
 */
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Agents
{
    public class AgentBulkLookupResponse
    {
        public Dictionary<Guid, AgentModel>? Agents { get; set; }
    }
}
