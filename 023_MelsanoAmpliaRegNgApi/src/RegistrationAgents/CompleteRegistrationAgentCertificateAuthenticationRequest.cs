/*
 * Completes certificate authentication with a State and the challenge signature bytes.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class CompleteRegistrationAgentCertificateAuthenticationRequest
	{
		public string State { get; set; }

		public byte[] ChallengeSignature { get; set; }
	}
}
