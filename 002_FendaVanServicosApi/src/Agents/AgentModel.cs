/*
 * Identifies an agent by id, name and type, user or application.
 */
using System;

namespace FendaVan.Servicos.Api.Agents
{
    public class AgentModel
    {
        public Guid Id { get; set; }
        public AgentTypes Type { get; set; }
        public string Name { get; set; }
    }
}
