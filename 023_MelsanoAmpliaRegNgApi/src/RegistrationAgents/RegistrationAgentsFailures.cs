namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    /// <summary>
    /// NoCertificateFound is 1 and CertificateMismatch is 3; 0 names no failure.
    /// </summary>
    public enum StartRegistrationAgentCertificateAuthenticationFailures
    {
        NoCertificateFound = 1,
        WaitingApproval,
        CertificateMismatch
    }

    public enum UpdateRegistrationAgentCertificateFailures
    {
        InvalidCertificate = 1
    }
}
