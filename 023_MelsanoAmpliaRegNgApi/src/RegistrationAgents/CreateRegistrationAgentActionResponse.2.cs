/*
 * Outcome of an agent action: a success flag and an optional failure value.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class CreateRegistrationAgentActionResponse
    {
        public bool Success { get; set; }

        public UpdateUserSubAccessFailure? Failure { get; set; }
    }
}
