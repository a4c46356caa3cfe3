/*
 * Creation result: a success flag, an optional failure reason, and the new agent id if any.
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
