/*
 * Sends back the state from the start step along with the signature over its challenge.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class CompleteRegistrationAgentCertificateAuthenticationRequest
    {
        public string State { get; set; }

        public byte[] ChallengeSignature { get; set; }
    }
}
