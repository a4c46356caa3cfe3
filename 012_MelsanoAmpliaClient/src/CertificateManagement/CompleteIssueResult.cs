/*
 * Pairs a ManagedCertificate with the API's PendingSignatureModel as an immutable result, storing
 * both exactly as the internal caller passes them, with no null checks.
 */
namespace Melsano.Amplia.Client.CertificateManagement
{
    public class CompleteIssueResult
    {
        public ManagedCertificate Certificate { get; }
        public Amplia.Api.ManagedCertificates.PendingSignatureModel PendingSignature { get; }

        internal CompleteIssueResult(ManagedCertificate certificate, Amplia.Api.ManagedCertificates.PendingSignatureModel pendingSignature)
        {
            Certificate = certificate;
            this.PendingSignature = pendingSignature;
        }
    }
}
