/*
 * Adds nothing to FailableResponse beyond typing it with the certificate update failure values.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class UpdateRegistrationAgentCertificateResponse : FailableResponse<UpdateRegistrationAgentCertificateFailures>
    {
    }
}
