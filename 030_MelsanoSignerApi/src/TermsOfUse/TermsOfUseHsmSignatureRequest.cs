/*
 * Signs a terms-of-use version with the HSM certificate chosen by CertificateId, using the PIN in
 * HsmPin and client evidences.
 */
using Melsano.Signer.Api.Signature;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class TermsOfUseHsmSignatureRequest
    {
        public int VersionId { get; set; }
        public Guid CertificateId { get; set; }
        public string HsmPin { get; set; }
        public SignatureEvidencesFromClientModel Evidences { get; set; }
    }
}
