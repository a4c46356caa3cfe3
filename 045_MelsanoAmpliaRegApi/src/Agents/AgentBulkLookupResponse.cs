/*
 * Bulk lookup result that maps each agent id to its AgentModel.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Agents
{
    public class AgentBulkLookupResponse
    {
        public Dictionary<Guid, AgentModel> Agents { get; set; }
    }
}
