/*
 * Carries a certificate issuance through a session object. Issuing starts from a request. Later
 * steps take the session to attach a partition and key, adjust CSR generation and fetch an
 * agreement for a CSR, and they finish with a signature over that agreement.
 */
using System;
using System.Threading.Tasks;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Pki;

namespace Melsano.Amplia.Site.Services.CertificateIssuing {
    public interface ICertificateIssuingService {
        Task<CertificateIssuingServiceStartIssueResult> StartIssueAsync(StartIssueManagedCertificateRequest request);

        Task SetKeyInfoAsync(CertificateIssuingServiceIssueSession session, Guid partitionId, Guid keyId);

        void CustomizeCsrGeneration(CertificateIssuingServiceIssueSession session, CsrGenerator csrGen);

        Task<CertificateIssuingServiceGetAgreementResult> GetAgreementAsync(CertificateIssuingServiceIssueSession session, Csr csr);

        Task<CertificateIssuingServiceCompleteIssueResult> CompleteIssueAsync(CertificateIssuingServiceIssueSession session, byte[] agreementSignature);
    }
}
