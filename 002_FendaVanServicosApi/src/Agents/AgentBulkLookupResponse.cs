/*
 * Maps each looked-up agent id to its agent model.
 */
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Agents
{
    public class AgentBulkLookupResponse
    {
        public Dictionary<Guid, AgentModel> Agents { get; set; }
    }
}
