/*
 * Enrollment request that carries a list of biometric body part captures for a registration agent.
 */
using NorletraPSBio = Melsano.AmpliaRegNg.Api.NorletraPSBio;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class EnrollRegistrationAgentRequest
    {
        public List<NorletraPSBio.BodyPartData> Biometrics { get; set; }
    }
}
