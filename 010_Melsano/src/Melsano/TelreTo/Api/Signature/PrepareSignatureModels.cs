using System;

namespace Melsano.TelreTo.Api.Signature
{
    /// <summary>
    /// Request of POST api/signature (signature preparation), as TelreToService.PrepareSignatureAsync sends it:
    /// the file, the signer's certificate and the options of one signature type.
    /// </summary>
    public class PrepareSignatureRequest
    {
        public FileReferenceModel File { get; set; }
        public CertificateReferenceModel Certificate { get; set; }
        public string DocumentKey { get; set; }
        public Guid? SecurityContextId { get; set; }
        public SignatureTypes? SignatureType { get; set; }
        public CmsSignatureOptions CmsSignatureOptions { get; set; }
        public PdfSignatureOptions PdfSignatureOptions { get; set; }
        public XmlSignatureOptions XmlSignatureOptions { get; set; }
    }

    /// <summary>
    /// Response of POST api/signature: on success what to sign and the state to complete with; on failure the
    /// failure with the certificate and its validation results.
    /// </summary>
    public class PrepareSignatureResponse
    {
        public bool Success { get; set; }
        public PrepareSignatureFailures? Failure { get; set; }
        public CertificateModel Certificate { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
        public SignatureParametersModel ToSign { get; set; }
        public string State { get; set; }
    }
}
