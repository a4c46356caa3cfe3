/*
 * Result of preparing online issuance, with PrepareOnlineIssuanceFailures. Besides the subject
 * authentication result, it returns the session State, nullable ExpiresIn and KeySize, key
 * exportability, authority, holder and organization identity, the certificate type and a separate
 * OtpState.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PrepareOnlineIssuanceResponse: FailableResponse<PrepareOnlineIssuanceFailures>
    {
        public SubjectAuthenticationResult AuthenticationResult { get; set; }
        public string State { get; set; }
        public int? ExpiresIn { get; set; }
        public int? KeySize { get; set; }
        public bool NonExportableKey { get; set; }
        public string AuthorityName { get; set; }
        public string AuthorityCnpj { get; set; }
        public string CertificateType { get; set; }
        public string HolderName { get; set; }
        public string HolderIdentifier { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OtpState { get; set; }
    }
}
