/*
 * Describes one agent by its Guid, its AgentTypes kind and its name.
 */
using System;

namespace Melsano.BStamper.Api.Agents
{
    public class AgentModel
    {
        public Guid Id { get; set; }
        public AgentTypes Type { get; set; }
        public string Name { get; set; }
    }
}
