/*
 * Holds looked-up agents in a dictionary keyed by their Guid identifiers.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Spa.Api.Agents 
{
    public class AgentBulkLookupResponse
    {
        public Dictionary<Guid, AgentModel> Agents { get; set; }
    }
}
