/*
 * Holds the request data and response models for issuing a certificate in three steps: start, key
 * generation and completion. The start data carries an order number and two issue secrets, and its
 * model returns a CertificateIssueSession string with the PIN/PUK policy, the issue details and a
 * subject. That session string appears again in the key-generation data and model and in the
 * completion data, which links the steps together. The key step also takes a PIN and PUK and
 * returns a generated PUK, an OTP client and an agreement reference. Completion returns a pending
 * signature.
 */
using System;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Api.OtpClients;
using Melsano.Psc.Api.PendingSignatures;

namespace Melsano.Psc.Api.CertificateIssue
{
    public class StartCertificateIssueData
    {
        public string OrderNumber { get; set; }
        public string IssueSecret { get; set; }
        public string AdditionalIssueSecret { get; set; }
    }

    public class CertificateIssueDetailsModel
    {
        public string OrderNumber { get; set; }
        public string CertificateType { get; set; }
        public string SubjectIdentifier { get; set; }
        public string SubjectDisplayName { get; set; }
        public string SubjectEmailAddress { get; set; }
        public ManagedCertificateMetadataModel CertificateMetadata { get; set; }
    }

    public class StartCertificateIssueModel
    {
        public string CertificateIssueSession { get; set; }
        public PinPukPolicyModel PinPukPolicy { get; set; }
        public CertificateIssueDetailsModel IssueDetails { get; set; }
        public string Subject { get; set; }
    }

    public class GenerateCertificateKeyData
    {
        public string CertificateIssueSession { get; set; }
        public string Pin { get; set; }
        public string Puk { get; set; }
    }

    public class CertificateAgreementModel
    {
        public string Url { get; set; }
        public string ContentType { get; set; }
    }

    public class GenerateCertificateKeyModel
    {
        public string CertificateIssueSession { get; set; }
        public string GeneratedPuk { get; set; }
        public OtpClientModel OtpClient { get; set; }
        public CertificateAgreementModel Agreement { get; set; }
    }

    public class CompleteCertificateIssueData
    {
        public string CertificateIssueSession { get; set; }
        /// <summary>
        /// This Guid identifies an OTP client, the same kind of client that OtpClientModel
        /// describes in the key-generation model.
        /// </summary>
        public Guid OtpClientId { get; set; }
        public string Otp { get; set; }
        public string Pin { get; set; }
    }

    public class CompleteCertificateIssueModel
    {
        public PendingSignatureModel PendingSignature { get; set; }
    }
}
