/*
 * Result of preparing certificate issuing, with PrepareCertificateIssuingFailures. It carries the
 * session State and ExpiresIn, key size, media type and exportability, certificate format and
 * type, holder contact data, the subject authentication result and two CSR flags.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PrepareCertificateIssuingResponse : FailableResponse<PrepareCertificateIssuingFailures>
    {
        /// <summary>
        /// Nullable, like KeyMediaType, CertificateFormat and ExpiresIn, so these values can be
        /// left unset.
        /// </summary>
        public int? KeySize { get; set; }
        public string State { get; set; }
        public KeyMediaTypes? KeyMediaType { get; set; }
        public SubjectAuthenticationResult AuthenticationResult { get; set; }
        public CertificateFormats? CertificateFormat { get; set; }
        public string CertificateType { get; set; }
        public string HolderIdentifier { get; set; }
        public string HolderName { get; set; }
        public string HolderEmailAddress { get; set; }
        public string HolderPhone { get; set; }
        public int? ExpiresIn { get; set; }
        public bool IssueByCsr { get; set; }
        public bool RequireCsr { get; set; }
        public bool NonExportableKey { get; set; }
    }
}
