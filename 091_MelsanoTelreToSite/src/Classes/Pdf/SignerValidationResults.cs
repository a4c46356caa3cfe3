/*
 * Holds one signer's validation results, certificate, name, email, SHA-256 thumbprint and optional
 * time. The signature explorers fill it per signer through ModelConversions.ToPdfModel.
 */
namespace Melsano.TelreTo.Site.Classes.Pdf
{
    using Melsano.Pki;
    using System;
    using Melsano.TelreTo.Api;

    public class SignerValidationResults
    {

        public ValidationResults ValidationResults { get; set; }
        public CertificateModel Certificate { get; set; }
        public string SignerName { get; set; }
        public string SignerEmail { get; set; }
        public byte[] ThumbprintSHA256 { get; set; }
        public DateTime? DateTime { get; set; }
    }
}
