namespace Melsano.AmpliaRegNg.Site
{
    /// <summary>
    /// Purposes of the site's data protectors. The member name is the purpose string (see
    /// DataProtectionProviderExtensions.CreateProtector), so renaming a member makes data protected
    /// under it unreadable.
    /// </summary>
    public enum DataProtectionPurposes
    {
        AgentPrepareCertificateIssuingProtection,
        AgentRevocationSessionProtection,
        AgentStartCertificateIssuingProtection,
        BioClientLiveness3dCancellationProtection,
        BioClientLiveness3dProtection,
        BioClientPublicLiveness3dProtection,
        BiometricAuthenticationTokenProtection,
        CertificateAuthenticationTokenProtection,
        ConfirmationSignaturesSessionProtection,
        DeviceAuthenticationStateProtection,
        DeviceAuthenticationTokenProtection,
        DownloadCertificateSessionProtection,
        EmailUnsubscribeTokenProtection,
        EnrollSessionProtection,
        ExportedFileTicketProtection,
        ExternalBlobStorageContentEncryptionKeyProtection,
        IssueKeyProtection,
        IssuePreparationSessionProtection,
        IssuerSessionProtection,
        IssuingSessionProtection,
        NorletraBioServiceStartVerifyProtection,
        OnlineIssuanceAgreementSessionProtection,
        OnlineIssuanceSessionProtection,
        OtpProtection,
        OtpSuccessProtection,
        PreValidationLiveness3dProtection,
        PreValidationReusableDocumentProtection,
        RegistrationAgentCertificateAuthenticationStartProtection,
        RevocationSessionProtection,
        SealCertificateKeyProtection,
        ValidationSignaturesSessionProtection,
        VerifySessionProtection,
        VideoIdentificationProtection,
        WebhookSecretProtection,
    }
}
