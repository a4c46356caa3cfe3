/*
 * Failures of registration agent certificate authentication and update. In the start enum the
 * originals are 1 to 3 and the site's members are the separate values 4 to 6.
 */
namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public enum StartRegistrationAgentCertificateAuthenticationFailures
    {
        NoCertificateFound = 1,
        WaitingApproval,
        CertificateMismatch,
        // Members the site (006) uses.
        AgentCertificateNotMatch = 4,
        CertificateNotApproved = 5,
        NoCertificate = 6,
    }

    public enum UpdateRegistrationAgentCertificateFailures
    {
        InvalidCertificate = 1
    }
}
