/*
 * Creation outcome: a success flag, an optional failure value and the optional Id of the created
 * agent.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class CreateRegistrationAgentResponse
    {
        public bool Success { get; set; }

        public CreateRegistrationAgentFailures? Failure { get; set; }

        public Guid? Id { get; set; }
    }
}
