/*
 * Failable response with no fields beyond its base failure.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class UpdateRegistrationAgentCertificateResponse : FailableResponse<UpdateRegistrationAgentCertificateFailures>
	{
	}
}
