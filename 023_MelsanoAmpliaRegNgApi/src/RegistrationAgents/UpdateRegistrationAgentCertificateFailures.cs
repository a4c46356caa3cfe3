/*
 * Single failure, InvalidCertificate, valued 1 so that 0 stays unnamed.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public enum UpdateRegistrationAgentCertificateFailures
    {
        InvalidCertificate = 1
    }
}
