/*
 * Requests an agent action of a given type with a free-text reason.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentActionRequest
	{
		public RegistrationAgentActionTypes Type { get; set; }

		public string Reason { get; set; }
	}
}
