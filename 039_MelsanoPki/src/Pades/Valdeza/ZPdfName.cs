/*
 * Gathers the PdfName constants used for PAdES signature, timestamp and validation-data
 * dictionaries, created once as static fields so every caller compares against the same instances.
 * The subclass adds no behaviour, and its constructors pass their arguments unchanged to PdfName.
 */
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza
{
    class ZPdfName : PdfName
    {
        public static readonly PdfName ESIC = new PdfName("ESIC");
        /// <summary>
        /// These two are the ETSI signature subfilter values: a detached CAdES signature and an RFC
        /// 3161 document timestamp.
        /// </summary>
        public static readonly PdfName ETSI_CADES_DETACHED = new PdfName("ETSI.CAdES.detached");
        public static readonly PdfName ETSI_RFC3161 = new PdfName("ETSI.RFC3161");
        public static readonly PdfName DOCTIMESTAMP = new PdfName("DocTimeStamp");
        public static readonly PdfName DSS = new PdfName("DSS");
        public static readonly PdfName CERTS = new PdfName("Certs");
        /// <summary>
        /// Singular and plural forms such as CRL and CRLs are separate keys, so pick the spelling
        /// the target dictionary expects.
        /// </summary>
        public static readonly PdfName CRL = new PdfName("CRL");
        public static readonly PdfName CRLS = new PdfName("CRLs");
        public static readonly PdfName OCSP = new PdfName("OCSP");
        public static readonly PdfName OCSPS = new PdfName("OCSPs");
        public static readonly PdfName VRI = new PdfName("VRI");
        public static readonly PdfName FIELDMDP = new PdfName("FieldMDP");
        public static readonly PdfName PbadPolicyArtifact = new PdfName("PbadPolicyArtifact");
        public static readonly PdfName PbadPolicyArtifacts = new PdfName("PbadPolicyArtifacts");
        public static readonly PdfName PbadLpaArtifact = new PdfName("PbadLPAArtifact");
        public static readonly PdfName PbadLpaArtifacts = new PdfName("PbadLPAArtifacts");
        public static readonly PdfName PbadLpaSignature = new PdfName("PbadLPASignature");
        public static readonly PdfName PbadLpaSignatures = new PdfName("PbadLPASignatures");

        public ZPdfName(string value) : base(value)
        {
        }

        /// <summary>
        /// The flag goes unchanged to the base constructor's second parameter.
        /// </summary>
        public ZPdfName(string name, bool bonus) : base(name, bonus)
        {
        }

        public ZPdfName(byte[] value) : base(value)
        {
        }
    }
}
