/*
 * Describes one agent by its identifier, agent type and name.
 */
using System;

namespace Melsano.Spa.Api.Agents {
    public class AgentModel {
        public Guid Id { get; set; }
        public AgentTypes Type { get; set; }
        public string Name { get; set; }
    }
}
