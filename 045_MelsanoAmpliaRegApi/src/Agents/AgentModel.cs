/*
 * Carries an agent's Guid identifier, its AgentTypes kind, and a name.
 */
using System;

namespace Melsano.AmpliaReg.Api.Agents
{
    public class AgentModel
    {
        public Guid   Id        { get; set; }
        public AgentTypes Type      { get; set; }
        public string Name      { get; set; }
    }
}
