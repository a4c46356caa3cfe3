/*
 * Certificate authentication start failures: NoCertificateFound is 1, WaitingApproval is 2.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public enum StartRegistrationAgentCertificateAuthenticationFailures
    {
        NoCertificateFound = 1,
        WaitingApproval
    }
}
