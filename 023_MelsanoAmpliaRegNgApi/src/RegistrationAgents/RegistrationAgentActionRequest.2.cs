/*
 * Names an action type to apply to an agent, with a free-text reason.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentActionRequest
    {
        public RegistrationAgentActionTypes Type { get; set; }

        public string Reason { get; set; }
    }
}
