/*
 * Action result: a success flag and an optional user sub-access failure.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class CreateRegistrationAgentActionResponse
	{
		public bool Success { get; set; }
		public UpdateUserSubAccessFailure? Failure { get; set; }
	}
}
