/*
 * Central table of the XML-DSig and XAdES element and attribute names. It holds unprefixed
 * attribute names as strings, namespace prefixes, namespace URIs and shared XmlName instances.
 * Each nested class initializes its fields on first use. Every XmlName is built by XmlDSigName,
 * XadesName or XadesV141Name, whose Prefix override feeds the qualified Name, so
 * XmlDSig.Signature.Name is "ds:Signature" while its LocalName is "Signature". XmlName keeps its
 * parts in readonly fields, so one instance per name is shared by all code that refers to it.
 */
namespace Melsano.Pki.Xml
{
    internal static class XmlNames
    {
        /// <summary>
        /// Attribute names are plain strings rather than XmlName objects, so they carry neither
        /// prefix nor namespace.
        /// </summary>
        internal static class Attributes
        {
            public static readonly string Qualifier = "Qualifier";
            /// <summary>
            /// The field name and its value differ in case; the value "OIDAsURN" is the attribute
            /// name callers get, and renaming the field leaves it unchanged.
            /// </summary>
            public static readonly string OidAsUrn = "OIDAsURN";
            public static readonly string Algorithm = "Algorithm";
            public static readonly string Type = "Type";
            public static readonly string Uri = "URI";
            /// <summary>
            /// This Id has no namespace, while the default global rule in XmlIdResolutionTable
            /// pairs "Id" with the XML-DSig namespace, so the two are different XmlNodeName keys.
            /// </summary>
            public static readonly string Id = "Id";

            public static readonly string ObjectReference = "ObjectReference";
        }

        /// <summary>
        /// Prefix strings returned by the Prefix overrides of XmlDSigName and XadesV141Name; each
        /// becomes the text before the colon in every Name built by that class. Each class returns
        /// its namespace URI separately, so editing a prefix here renames elements without moving
        /// them to another namespace.
        /// </summary>
        internal static class Prefix
        {
            public static readonly string XmlDSig = "ds";
            public static readonly string Xades = "xades";
            public static readonly string XadesV141 = "xadesv141";
            public static readonly string NFe = "nfe";
        }

        /// <summary>
        /// Read from ExtendedSignedXml.XadesNamespaceUri during static initialization of XmlNames,
        /// so it tracks that constant instead of holding its own literal.
        /// </summary>
        public static readonly string XAdESNamespace = ExtendedSignedXml.XadesNamespaceUri;

        /// <summary>
        /// Every name here is an XmlDSigName, so its Name carries the "ds" prefix from
        /// Prefix.XmlDSig.
        /// </summary>
        public static class XmlDSig
        {
            /// <summary>
            /// SignedXml.XmlDsigNamespaceUrl is the framework constant for the XML-DSig namespace,
            /// the same URI that XmlDSigName.Namespace returns as a literal.
            /// </summary>
            public static readonly string Namespace = System.Security.Cryptography.Xml.SignedXml.XmlDsigNamespaceUrl;

            /// <summary>
            /// Worked example: Signature.Name is "ds:Signature" and Signature.LocalName is
            /// "Signature", so ToString() gives the first and ToString(false) the second. The
            /// prefix is read when the field is built, on the first access to XmlDSig.
            /// </summary>
            public static readonly XmlName Signature = new XmlDSigName("Signature");
            public static readonly XmlName SignedInfo = new XmlDSigName("SignedInfo");
            public static readonly XmlName KeyInfo = new XmlDSigName("KeyInfo");
            public static readonly XmlName SignatureValue = new XmlDSigName("SignatureValue");
            public static readonly XmlName SignatureMethod =
                    new XmlDSigName("SignatureMethod");
            public static readonly XmlName Reference = new XmlDSigName("Reference");
            public static readonly XmlName DigestMethod = new XmlDSigName("DigestMethod");
            public static readonly XmlName DigestValue = new XmlDSigName("DigestValue");
            public static readonly XmlName X509IssuerName = new XmlDSigName("X509IssuerName");
            public static readonly XmlName X509SerialNumber = new XmlDSigName("X509SerialNumber");
            public static readonly XmlName Canonicalization = new XmlDSigName("Canonicalization");
            public static readonly XmlName CanonicalizationMethod =
                    new XmlDSigName("CanonicalizationMethod");
            public static readonly XmlName X509Certificate = new XmlDSigName("X509Certificate");

            /// <summary>
            /// XPath and Object are built the same way as the names above and also carry the "ds"
            /// prefix.
            /// </summary>
            public static readonly XmlName XPath = new XmlDSigName("XPath");
            public static readonly XmlName Object = new XmlDSigName("Object");
        }

        /// <summary>
        /// Every entry here is a XadesName, so its prefix and namespace are whatever that class
        /// reports.
        /// </summary>
        public static class Xades
        {
            // 3
            public static readonly XmlName CertDigest = new XadesName("CertDigest");
            public static readonly XmlName IssuerSerial = new XadesName("IssuerSerial");

            // 5
            public static readonly XmlName DigestAlgAndValue = new XadesName("DigestAlgAndValue");
            public static readonly XmlName Identifier = new XadesName("Identifier");
            public static readonly XmlName Description = new XadesName("Description");

            // 6
            public static readonly XmlName EncapsulatedX509Certificate =
                    new XadesName("EncapsulatedX509Certificate");
            public static readonly XmlName EncapsulatedTimeStamp =
                    new XadesName("EncapsulatedTimeStamp");
            
            // 7
            public static readonly XmlName Issuer = new XadesName("Issuer");

            // 8
            public static readonly XmlName IssueTime = new XadesName("IssueTime");
            public static readonly XmlName Number = new XadesName("Number");
            public static readonly XmlName CRLIdentifier = new XadesName("CRLIdentifier");
            public static readonly XmlName OCSPIdentifier = new XadesName("OCSPIdentifier");
            public static readonly XmlName ProducedAt = new XadesName("ProducedAt");
            public static readonly XmlName ResponderID = new XadesName("ResponderID");
            public static readonly XmlName ByName = new XadesName("ByName");
            public static readonly XmlName ByKey = new XadesName("ByKey");

            // 6.2
            public static readonly XmlName SigningCertificate = new XadesName("SigningCertificate");
            // + 7.2.4
            public static readonly XmlName Cert = new XadesName("Cert");
            public static readonly XmlName SigningTime = new XadesName("SigningTime");

            // 7.2.2
            public static readonly XmlName SignaturePolicyIdentifier =
                    new XadesName("SignaturePolicyIdentifier");

            // 7.2.6
            public static readonly XmlName SignaturePolicyId =
                    new XadesName("SignaturePolicyId");
            /// <summary>
            /// The local name matches the XmlPolicyIdentifier.SigPolicyId property, which is the
            /// value XmlAcceptablePoliciesCatalog keys its policies by.
            /// </summary>
            public static readonly XmlName SigPolicyId = new XadesName("SigPolicyId");
            public static readonly XmlName SigPolicyHash = new XadesName("SigPolicyHash");
            public static readonly XmlName SigPolicyQualifiers =
                    new XadesName("SigPolicyQualifiers");
            public static readonly XmlName SigPolicyQualifier = new XadesName("SigPolicyQualifier");
            public static readonly XmlName SPURI = new XadesName("SPURI");

            // 8.2.2
            public static readonly XmlName CommitmentTypeIndication =
                    new XadesName("CommitmentTypeIndication");
            public static readonly XmlName CommitmentTypeId = new XadesName("CommitmentTypeId");

            // 6.3
            public static readonly XmlName DataObjectFormat = new XadesName("DataObjectFormat");
            public static readonly XmlName MimeType = new XadesName("MimeType");
            public static readonly XmlName ObjectIdentifier = new XadesName("ObjectIdentifier");

            public static readonly XmlName AllSignedDataObjects = new XadesName("AllSignedDataObjects");

            // qualifying properties
            public static readonly XmlName QualifyingProperties = new XadesName("QualifyingProperties");
            /// <summary>
            /// SignedProperties and UnsignedProperties, with their signature and data-object
            /// children, are the property containers under QualifyingProperties in XAdES.
            /// </summary>
            public static readonly XmlName SignedProperties = new XadesName("SignedProperties");
            public static readonly XmlName SignedSignatureProperties = new XadesName("SignedSignatureProperties");
            public static readonly XmlName SignedDataObjectProperties = new XadesName("SignedDataObjectProperties");
            public static readonly XmlName UnsignedSignatureProperties = new XadesName("UnsignedSignatureProperties");
            public static readonly XmlName UnsignedProperties = new XadesName("UnsignedProperties");

            public static readonly XmlName CertificateValues = new XadesName("CertificateValues");
            public static readonly XmlName CompleteCertificateRefs = new XadesName("CompleteCertificateRefs");
            public static readonly XmlName AttributeCertificateRefs = new XadesName("AttributeCertificateRefs");
            public static readonly XmlName RevocationValues = new XadesName("RevocationValues");
            public static readonly XmlName CompleteRevocationRefs = new XadesName("CompleteRevocationRefs");
            public static readonly XmlName AttributeRevocationRefs = new XadesName("AttributeRevocationRefs");
            public static readonly XmlName AttrAuthoritiesCertValues = new XadesName("AttrAuthoritiesCertValues");
            public static readonly XmlName AttributeRevocationValues = new XadesName("AttributeRevocationValues");
            public static readonly XmlName CertRefs = new XadesName("CertRefs");
            public static readonly XmlName CRLRefs = new XadesName("CRLRefs");
            public static readonly XmlName OCSPRefs = new XadesName("OCSPRefs");
            public static readonly XmlName CRLRef = new XadesName("CRLRef");
            public static readonly XmlName OCSPRef = new XadesName("OCSPRef");
            public static readonly XmlName CRLValues = new XadesName("CRLValues");
            public static readonly XmlName OCSPValues = new XadesName("OCSPValues");
            public static readonly XmlName EncapsulatedCRLValue = new XadesName("EncapsulatedCRLValue");
            public static readonly XmlName EncapsulatedOCSPValue = new XadesName("EncapsulatedOCSPValue");
            public static readonly XmlName CounterSignature = new XadesName("CounterSignature");

            /// <summary>
            /// These three timestamp names are XadesName entries, while ArchiveTimeStamp sits in
            /// XadesV141 below because it needs another prefix and namespace.
            /// </summary>
            public static readonly XmlName SignatureTimeStamp = new XadesName("SignatureTimeStamp");
            public static readonly XmlName RefsOnlyTimeStamp = new XadesName("RefsOnlyTimeStamp");
            public static readonly XmlName SigAndRefsTimeStamp = new XadesName("SigAndRefsTimeStamp");
        }

        /// <summary>
        /// A separate class, so its names are built by XadesV141Name and take the "xadesv141"
        /// prefix and the v1.4.1 namespace.
        /// </summary>
        public static class XadesV141
        {
            /// <summary>
            /// Name is "xadesv141:ArchiveTimeStamp" and LocalName is "ArchiveTimeStamp".
            /// </summary>
            public static readonly XmlName ArchiveTimeStamp = new XadesV141Name("ArchiveTimeStamp");
        }
    }
}
