/*
 * Failable start of certificate authentication, returning a State and a digest challenge to be
 * signed.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class StartRegistrationAgentCertificateAuthenticationResponse : FailableResponse<StartRegistrationAgentCertificateAuthenticationFailures>
	{
		public string State { get; set; }
		public DigestAlgorithmAndValueModel Challenge { get; set; }
	}
}
