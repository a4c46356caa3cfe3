/*
 * Carries a list of agent ids to look up in one request.
 */
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Agents
{
    public class AgentBulkLookupRequest
    {
        public List<Guid> Ids { get; set; }
    }
}
