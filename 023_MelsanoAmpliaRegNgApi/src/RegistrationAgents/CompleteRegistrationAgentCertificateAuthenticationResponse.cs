/*
 * Response returning a Token string from certificate authentication.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class CompleteRegistrationAgentCertificateAuthenticationResponse
	{
		public string Token { get; set; }
	}
}
