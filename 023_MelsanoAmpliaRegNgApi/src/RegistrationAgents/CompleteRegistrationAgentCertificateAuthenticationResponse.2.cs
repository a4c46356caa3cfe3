/*
 * Result of a completed certificate authentication, holding only a token string.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class CompleteRegistrationAgentCertificateAuthenticationResponse
    {
        public string Token { get; set; }
    }
}
