/*
 * First step of certificate authentication: returns a state and a digest challenge, and both come
 * back in the complete request.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class StartRegistrationAgentCertificateAuthenticationResponse : FailableResponse<StartRegistrationAgentCertificateAuthenticationFailures>
    {
        public string State { get; set; }

        public DigestAlgorithmAndValueModel Challenge { get; set; }
    }
}
