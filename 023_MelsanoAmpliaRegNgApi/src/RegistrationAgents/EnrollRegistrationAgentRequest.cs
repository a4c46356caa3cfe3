/*
 * Enrollment request carrying a list of body part data entries.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class EnrollRegistrationAgentRequest
	{
		public List<BodyPartData> Biometrics { get; set; }
	}
}
