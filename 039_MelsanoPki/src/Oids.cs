using System;
using System.Collections.Generic;

namespace Melsano.Pki
{
    /// <summary>
    /// These are dotted-decimal OID strings, compared as text by callers. Fields are static
    /// readonly, not const, so each value is read at run time.
    /// </summary>
    internal static class Oids
    {
        #region Hash algorithm OIDs

        /// <summary>
        /// OID for MD5 hash algorithm
        /// </summary>
        public static readonly string MD5 = "1.2.840.113549.2.5";

        /// <summary>
        /// OID for SHA-1 hash algorithm
        /// </summary>
        public static readonly string SHA1 = "1.3.14.3.2.26";

		/// <summary>
        /// OID for SHA-256 hash algorithm
        /// </summary>
        public static readonly string SHA256 = "2.16.840.1.101.3.4.2.1";

		/// <summary>
        /// OID for SHA-384 hash algorithm
        /// </summary>
        public static readonly string SHA384 = "2.16.840.1.101.3.4.2.2";

		/// <summary>
        /// OID for SHA-512 hash algorithm
        /// </summary>
        public static readonly string SHA512 = "2.16.840.1.101.3.4.2.3";

        #endregion

        #region Public key algorithm OIDs (encryption and signature)

        /// <summary>
        /// OID for MD2 with RSA encryption
        /// </summary>
        public static readonly string MD2WithRSA = "1.2.840.113549.1.1.2";

        /// <summary>
        /// OID for MD5 with RSA encryption
        /// </summary>
        public static readonly string MD5WithRSA = "1.2.840.113549.1.1.4";

        /// <summary>
        /// OID for SHA-1 with RSA encryption
        /// </summary>
        public static readonly string SHA1WithRSA = "1.2.840.113549.1.1.5";

        /// <summary>
        /// OID for RSASSA-PSS
        /// </summary>
        public static readonly string RSASsaPss = "1.2.840.113549.1.1.10";
            
        /// <summary>
        /// OID for SHA-256 with RSA encryption
        /// </summary>
        public static readonly string SHA256WithRSA = "1.2.840.113549.1.1.11";

        /// <summary>
        /// OID for SHA-384 with RSA encryption
        /// </summary>
        public static readonly string SHA384WithRSA = "1.2.840.113549.1.1.12";

        /// <summary>
        /// OID for SHA-512 with RSA encryption
        /// </summary>
        public static readonly string SHA512WithRSA = "1.2.840.113549.1.1.13";

        /// <summary>
        /// OID for SHA-1 with DSA signature
        /// </summary>
        public static readonly string SHA1WithDSA = "1.2.840.10040.4.3";

        /// <summary>
        /// OID for SHA-256 with DSA signature
        /// </summary>
        public static readonly string SHA256WithDSA = "2.16.840.1.101.3.4.3.2";

        /// <summary>
        /// OID for ECDSA curves
        /// </summary>
        public static readonly string ECDsaPrefix = "1.2.840.10045.3.1";

        /// <summary>
        /// OID for SHA-1 with ECDSA signature
        /// </summary>
        public static readonly string ECDsaWithSHA1 = "1.2.840.10045.4.1";

        /// <summary>
        /// OID for SHA-224 with ECDSA signature
        /// </summary>
        public static readonly string ECDsaWithSHA224 = "1.2.840.10045.4.3.1";

        /// <summary>
        /// OID for SHA-256 with ECDSA signature
        /// </summary>
        public static readonly string ECDsaWithSHA256 = "1.2.840.10045.4.3.2";

        /// <summary>
        /// OID for SHA-384 with ECDSA signature
        /// </summary>
        public static readonly string ECDsaWithSHA384 = "1.2.840.10045.4.3.3";

        /// <summary>
        /// OID for SHA-512 with ECDSA signature
        /// </summary>
        public static readonly string ECDsaWithSHA512 = "1.2.840.10045.4.3.4";

        /// <summary>
        /// Alternative OID for the SHA-1 with RSA signature.
        /// </summary>
        /// <remarks>
        /// This OID was once used and will still occurr in
        /// a few signatures.
        /// </remarks>
        [Obsolete("This field is a rare alias for the SHA1WithRSA algorithm, use the same-named field instead")]
        public static readonly string SHA1WithRSAOiw = "1.3.14.3.2.29";

        /// <summary>
        /// OID of the RSA encryption algorithm
        /// </summary>
        public static readonly string RSA = "1.2.840.113549.1.1.1";

        /// <summary>
        /// OID of the DSA encryption algorithm
        /// </summary>
        public static readonly string DSA = "1.2.840.10040.4.1";

        /// <summary>
        /// OID of the EC public key algorithm
        /// </summary>
        public static readonly string EC = "1.2.840.10045.2.1";

        #endregion Public key algorithm OIDs (encryption and signature)

        #region X509 v3 extension related OIDs

        /// <summary>
        /// OID for X509 extension Subject Alternative Name
        /// </summary>
		public static readonly string X509ExtensionSubjectAlternativeName = "2.5.29.17";

		/// <summary>
        /// OID that denotes that a certificate is a certificate authority
        /// </summary>
        public static readonly string X509ExtensionBasicContraints = "2.5.29.19";

        /// <summary>
        /// OID for Authority Key Identifier (used to validate the authenticity of a certificate)
        /// </summary>
        public static readonly string X509ExtensionAuthorityKeyIdentifier = "2.5.29.35";

        /// <summary>
        /// OID for Subject Key Identifier (used to uniquely identify a certificate)
        /// </summary>
        public static readonly string X509ExtensionSubjectKeyIdentifier = "2.5.29.14";

        /// <summary>
        /// OID for X509 extension CRL Number
        /// </summary>
        public static readonly string X509ExtensionCrlNumber = "2.5.29.20";

		/// <summary>
        /// OID for X509 extension CRL Reasons
        /// </summary>
        public static readonly string X509ExtensionCrlReasons = "2.5.29.21";

		/// <summary>
        /// OID for X509 extension Issuing Distribution Point
        /// </summary>
        public static readonly string X509ExtensionIssuingDistributionPoint = "2.5.29.28";

		/// <summary>
        /// OID for X509 extension Certificate Issuer
        /// </summary>
        public static readonly string X509ExtensionCertificateIssuer = "2.5.29.29";

		/// <summary>
        /// OID for X509 extension CRL Distribution Points
        /// </summary>
        public static readonly string X509ExtensionCrlDistributionPoints = "2.5.29.31";

		/// <summary>
		/// OID for no revocation available extension at the certificate
		/// </summary>
		public static readonly string X509ExtensionNoRevocationAvailable = "2.5.29.56";

        /// <summary>
        /// OID for X509 extension Certificate Policies
        /// </summary>
        public static readonly string X509ExtensionCertificatePolicies = "2.5.29.32";

        /// <summary>
        /// OID for X509 Certificate Policy Any
        /// </summary>
        public static readonly string X509CertificatePolicyAny = "2.5.29.32.0";

        /// <summary>
        /// OID for X509 certificate policy qualifier type CPS
        /// </summary>
        public static readonly string X509CertificatePolicyQualifierTypeCps = "1.3.6.1.5.5.7.2.1";

        /// <summary>
        /// OID for X509 certificate policy qualifier type User Notice
        /// </summary>
        public static readonly string X509CertificatePolicyQualifierTypeUserNotice = "1.3.6.1.5.5.7.2.2";

        /// <summary>
        /// OID for X509 extension Authority Info Access
        /// </summary>
        public static readonly string X509ExtensionAuthorityInformationAccess = "1.3.6.1.5.5.7.1.1";

        /// <summary>
        /// OID for X509 extension Qualified Certificate Statements
        /// </summary>
        public static readonly string X509ExtensionQualifiedCertificateStatements = "1.3.6.1.5.5.7.1.3";

        /// <summary>
        /// OID of the ETSI qualified certificate statement QcCompliance (ETSI EN 319 412-5)
        /// </summary>
        public static readonly string QCStatementCompliance = "0.4.0.1862.1.1";

        /// <summary>
        /// OID of the ETSI qualified certificate statement QcRetentionPeriod (ETSI EN 319 412-5)
        /// </summary>
        public static readonly string QCStatementRetentionPeriod = "0.4.0.1862.1.3";

        /// <summary>
        /// OID of the ETSI qualified certificate statement QcSSCD, the key in a qualified device (ETSI EN 319 412-5)
        /// </summary>
        public static readonly string QCStatementQualifiedDevice = "0.4.0.1862.1.4";

        /// <summary>
        /// OID of the ETSI qualified certificate statement QcType (ETSI EN 319 412-5)
        /// </summary>
        public static readonly string QCStatementComplianceCertificateType = "0.4.0.1862.1.6";

        /// <summary>
        /// OID of the ETSI qualified certificate statement QcCClegislation (ETSI EN 319 412-5)
        /// </summary>
        public static readonly string QCStatementLegislationCountries = "0.4.0.1862.1.7";

        /// <summary>
        /// OID for X509 Authority Information Access: CA Issuers location
        /// </summary>
        public static readonly string AccessDescriptionCAIssuers = "1.3.6.1.5.5.7.48.2";

        /// <summary>
        /// OID for X509 Authority Information Access: OCSP location
        /// </summary>
        public static readonly string AccessDescriptionOcsp = "1.3.6.1.5.5.7.48.1";

        /// <summary>
        /// OID for X509 extension Key Usage
        /// </summary>
        public static readonly string KeyUsage = "2.5.29.15";

        /// <summary>
        /// OID for X509 extension Extended Key
        /// </summary>
        public static readonly string ExtendedKeyUsage = "2.5.29.37";

        /// <summary>
        /// OID for X509 Extended Key Usage: Any usage
        /// </summary>
		public static readonly string ExtendedKeyUsageAny = "2.5.29.37.0";

		/// <summary>
        /// OID for X509 Extended Key Usage: Server authentication
        /// </summary>
        public static readonly string ExtendedKeyUsageServerAuth = "1.3.6.1.5.5.7.3.1";

        /// <summary>
        /// OID for X509 Extended Key Usage: Client authentication
        /// </summary>
        public static readonly string ExtendedKeyUsageClientAuth = "1.3.6.1.5.5.7.3.2";

        /// <summary>
        /// OID for X509 Extended Key Usage: Code signing
        /// </summary>
        public static readonly string ExtendedKeyUsageCodeSigning = "1.3.6.1.5.5.7.3.3";

        /// <summary>
        /// OID for X509 Extended Key Usage: EMail protection
        /// </summary>
        public static readonly string ExtendedKeyUsageEmailProtection = "1.3.6.1.5.5.7.3.4";

        /// <summary>
        /// OID for X509 Extended Key Usage: IP security end system
        /// </summary>
        public static readonly string ExtendedKeyUsageIpsecEndSystem = "1.3.6.1.5.5.7.3.5";

        /// <summary>
        /// OID for X509 Extended Key Usage: IP security tunnel
        /// </summary>
        public static readonly string ExtendedKeyUsageIpsecTunnel = "1.3.6.1.5.5.7.3.6";

        /// <summary>
        /// OID for X509 Extended Key Usage: IP security user
        /// </summary>
        public static readonly string ExtendedKeyUsageIpsecUser = "1.3.6.1.5.5.7.3.7";

        /// <summary>
        /// OID for X509 Extended Key Usage: Timestamping
        /// </summary>
        public static readonly string ExtendedKeyUsageTimeStamping = "1.3.6.1.5.5.7.3.8";

        /// <summary>
        /// OID for X509 Extended Key Usage: OCSP response signing
        /// </summary>
        public static readonly string ExtendedKeyUsageOcspSigning = "1.3.6.1.5.5.7.3.9";

        // id-kp-documentSigning (RFC 9336)
        public static readonly string ExtendedKeyUsageDocumentSigning = "1.3.6.1.5.5.7.3.36";

        #endregion X509 v3 extension related OIDs

        #region PKCS9 OIDs

        /// <summary>
        /// OID for the extensions request attribute 
        /// </summary>
        public static readonly string Pkcs9ExtensionRequest = "1.2.840.113549.1.9.14";

        #endregion PKCS9 OIDs

        #region CMS Signed-data OIDs

        /// <summary>
        /// OID for Data content type
        /// </summary>
        public static readonly string DataContentType = "1.2.840.113549.1.7.1";

        /// <summary>
        /// OID for Signed-data codification
        /// </summary>
        public static readonly string SignedDataContentType = "1.2.840.113549.1.7.2";

        /// <summary>
        /// OID for Enveloped-data codification
        /// </summary>
        public static readonly string EnvelopedDataContentType = "1.2.840.113549.1.7.3";

        /// <summary>
        /// OID for Digested-data codification
        /// </summary>
        public static readonly string DigestedDataContentType = "1.2.840.113549.1.7.5";

        /// <summary>
        /// OID for Encrypted-data codification
        /// </summary>
        public static readonly string EncryptedDataContentType = "1.2.840.113549.1.7.6";

        /// <summary>
        /// OID for Authenticated-data codification
        /// </summary>
        public static readonly string AuthenticatedDataContentType = "1.2.840.113549.1.9.16.1.2";

        /// <summary>
        /// OID for TimeStampToken (TSTInfo) codification
        /// </summary>
        public static readonly string TstInfoContentType = "1.2.840.113549.1.9.16.1.4";

        /// <summary>
        /// OID for Content-type attribute
        /// </summary>
        public static readonly string ContentTypeAttribute = "1.2.840.113549.1.9.3";

        /// <summary>
        /// OID for Message-Digest attribute
        /// </summary>
        public static readonly string MessageDigestAttribute = "1.2.840.113549.1.9.4";

        /// <summary>
        /// OID for Signing-Time attribute
        /// </summary>
        public static readonly string SigningTimeAttribute = "1.2.840.113549.1.9.5";

        /// <summary>
        /// OID for Signing-Certificate attribute
        /// </summary>
        public static readonly string SigningCertificateAttribute = "1.2.840.113549.1.9.16.2.12";

        /// <summary>
        /// OID for Signing-Certificate-v2 attribute
        /// </summary>
        public static readonly string SigningCertificateV2Attribute = "1.2.840.113549.1.9.16.2.47";

        /// <summary>
        /// OID for Signature-Timestamp attribute
        /// </summary>
        public static readonly string SignatureTimestampAttribute = "1.2.840.113549.1.9.16.2.14";

        /// <summary>
        /// OID for Signer-Attributes attribute
        /// </summary>
        public static readonly string SignerAttributeAttribute = "1.2.840.113549.1.9.16.2.2";

        /// <summary>
        /// OID for Signature-Policy-Identifier attribute
        /// </summary>
        public static readonly string SignaturePolicyIdentifierAttribute = "1.2.840.113549.1.9.16.2.15";

        /// <summary>
        /// OID for Complete-Certificate-Refs attribute
        /// </summary>
        public static readonly string CompleteCerticateRefsAttribute = "1.2.840.113549.1.9.16.2.21";

        /// <summary>
        /// OID for Complete-Revocation-Refs attribute
        /// </summary>
        public static readonly string CompleteRevocationRefsAttribute = "1.2.840.113549.1.9.16.2.22";

        /// <summary>
        /// OID for Certificate-Values attribute
        /// </summary>
        public static readonly string CertificateValuesAttribute = "1.2.840.113549.1.9.16.2.23";

        /// <summary>
        /// OID for Revocation-Values attribute
        /// </summary>
        public static readonly string RevocationValuesAttribute = "1.2.840.113549.1.9.16.2.24";

        /// <summary>
        /// OID for CAdES-C-Timestamp attribute
        /// </summary>
        public static readonly string CadesCTimestampAttribute = "1.2.840.113549.1.9.16.2.26";

        /// <summary>
        /// OID for SPURI field of SignaturePolicyIdentifer
        /// </summary>
        public static readonly string SignaturePolicyUri = "1.2.840.113549.1.9.16.5.1";

        /// <summary>
        /// OID for Time stamp on certificate and CRLs references
        /// </summary>
        public static readonly string CertCrlTimestamp = "1.2.840.113549.1.9.16.2.33";

        /// <summary>
        /// OID for Time stamp on signature and references, including the certificate and CRLs references
        /// </summary>
        public static readonly string ArchiveTimestamp = "1.2.840.113549.1.9.16.2.27";

        /// <summary>
        /// OID for Commitment-Type-Indication attribute
        /// </summary>
        public static readonly string CommitmentTypeAttribute = "1.2.840.113549.1.9.16.2.16";

        /// <summary>
        /// OID for S/MIME SigningDescription attribute
        /// </summary>
        public static readonly string Pkcs9SigningDescription = "1.2.840.113549.1.9.13";


        #endregion CMS Signed-data OIDs

        #region OIDs Atributos Brasil


        /// <summary>
        /// ICP-Brasil OIDs are built by concatenating Prefix with dotted suffixes, so each suffix
        /// must start with a dot. For example, Prefix plus PrefixCertificateA3 plus ".1.1" gives
        /// "2.16.76.1.3.1.1".
        /// </summary>
        public static class IcpBrasil
        {
            #region Prefixes

            /// <summary>
            /// This is the root arc for every ICP-Brasil value below. Changing it changes all of
            /// them.
            /// </summary>
            public static readonly String Prefix = "2.16.76.1";

            /// <summary>
            /// Joined with Prefix and ".0", this gives RootCertificateDeclarationPractices as
            /// "2.16.76.1.2.0".
            /// </summary>
            public static readonly String PrefixCertificateDeclarationPractices = ".2";

            /// <summary>
            /// PrefixCertificatePolicies and PrefixCertificateS1 both hold ".7", so they produce
            /// the same arc after Prefix.
            /// </summary>
            public static readonly String PrefixCertificatePolicies = ".7";
            public static readonly String PrefixCertificateA1 = ".4";
            public static readonly String PrefixCertificateA2 = ".5";
            /// <summary>
            /// The SAN attribute OIDs below are all built on this suffix. For example,
            /// SanCertificadoPessoaJuridicaNumeroCNPJ is "2.16.76.1.3.2.1".
            /// </summary>
            public static readonly String PrefixCertificateA3 = ".3";
            public static readonly String PrefixCertificateA4 = ".6";
            public static readonly String PrefixCertificateS1 = ".7";
            public static readonly String PrefixCertificateS2 = ".8";
            public static readonly String PrefixCertificateS3 = ".9";
            public static readonly String PrefixCertificateS4 = ".10";
            /// <summary>
            /// Two-level suffixes like this one append as they are written. For example, Prefix
            /// plus ".3.3" gives "2.16.76.1.3.3".
            /// </summary>
            public static readonly String PrefixCertificateT3 = ".3.3";
            public static readonly String PrefixCertificateT4 = ".3.4";
            /// <summary>
            /// PrefixCertificateSE_S and PrefixCertificateAE_S hold the same value, as do the two
            /// _H fields, so they produce identical strings.
            /// </summary>
            public static readonly String PrefixCertificateSE_S = ".4.1";
            public static readonly String PrefixCertificateSE_H = ".4.2";
            public static readonly String PrefixCertificateAE_S = ".4.1";
            public static readonly String PrefixCertificateAE_H = ".4.2";

            #endregion Prefixes

            #region ICP-Brasil signature policy arcs

            /// <summary>
            /// A piece of an ICP-Brasil signature policy OID (DOC-ICP-15.03): a policy is
            /// Prefix + ".7.1." + policy number + "." + major [+ "." + minor] of the policy
            /// document's version, where the policy number is the format's base (CAdES 0, XAdES 5,
            /// PAdES 10) plus the policy type (AD-RB 1 ... AD-RA 5). The fields below name the
            /// library's version label first, so the pieces are gathered and ordered on conversion
            /// to string. XAdES and PAdES labels are the document versions; the CAdES labels map to
            /// the documents their policies point at (PA_AD_xx_vM_N.der in CadesPolicySpec).
            /// </summary>
            internal sealed class PolicyOidPart
            {
                private static readonly Dictionary<string, string> cadesDocumentVersions = new Dictionary<string, string> {
                    { "1.0", "2.1" }, { "1.1", "2.2" }, { "2.0", "2.3" }, { "2.1", "2.4" }, { "2.2", "2.6" }, { "2.3", "2.7" }, { "2.4", "2.8" },
                };

                private static readonly Dictionary<string, string> cadesArchivalDocumentVersions = new Dictionary<string, string> {
                    { "2.0", "2.3" }, { "2.1", "2.4" }, { "2.2", "2.5" }, { "2.3", "2.7" }, { "2.4", "2.6" }, { "2.5", "2.8" },
                };

                private readonly string head;
                private readonly string version;
                private readonly int? formatBase;
                private readonly int? type;

                private PolicyOidPart(string head, string version, int? formatBase, int? type)
                {
                    this.head = head; this.version = version; this.formatBase = formatBase; this.type = type;
                }

                internal static PolicyOidPart Version(string version) => new PolicyOidPart(null, version, null, null);
                internal static PolicyOidPart Format(int formatBase) => new PolicyOidPart(null, null, formatBase, null);
                internal static PolicyOidPart Type(int type) => new PolicyOidPart(null, null, null, type);

                public static PolicyOidPart operator +(string head, PolicyOidPart part) => new PolicyOidPart(head, part.version, part.formatBase, part.type);

                public static PolicyOidPart operator +(PolicyOidPart a, PolicyOidPart b) => new PolicyOidPart(a.head, a.version ?? b.version, a.formatBase ?? b.formatBase, a.type ?? b.type);

                public static implicit operator string(PolicyOidPart part)
                {
                    var documentVersion = part.version;
                    if (part.formatBase == 0)
                    {
                        documentVersion = (part.type == 5 ? cadesArchivalDocumentVersions : cadesDocumentVersions)[part.version];
                    }
                    var arcs = documentVersion.Split('.');
                    return part.head + PrefixCertificatePolicies + ".1." + (part.formatBase + part.type) + "." + arcs[0] + (arcs[1] == "0" ? "" : "." + arcs[1]);
                }
            }

            internal static class CMSVersion
            {
                public static readonly PolicyOidPart V1_0 = PolicyOidPart.Version("1.0");
                public static readonly PolicyOidPart V1_1 = PolicyOidPart.Version("1.1");
                public static readonly PolicyOidPart V1_2 = PolicyOidPart.Version("1.2");
                public static readonly PolicyOidPart V1_3 = PolicyOidPart.Version("1.3");
                public static readonly PolicyOidPart V1_4 = PolicyOidPart.Version("1.4");
                public static readonly PolicyOidPart V2_0 = PolicyOidPart.Version("2.0");
                public static readonly PolicyOidPart V2_1 = PolicyOidPart.Version("2.1");
                public static readonly PolicyOidPart V2_2 = PolicyOidPart.Version("2.2");
                public static readonly PolicyOidPart V2_3 = PolicyOidPart.Version("2.3");
                public static readonly PolicyOidPart V2_4 = PolicyOidPart.Version("2.4");
                public static readonly PolicyOidPart V2_5 = PolicyOidPart.Version("2.5");
            }

            internal static readonly PolicyOidPart CADES = PolicyOidPart.Format(0);
            internal static readonly PolicyOidPart XADES = PolicyOidPart.Format(5);
            internal static readonly PolicyOidPart PADES = PolicyOidPart.Format(10);

            internal static class AttributeTypes
            {
                public static readonly PolicyOidPart ADRBasica = PolicyOidPart.Type(1);
                public static readonly PolicyOidPart ADRTempo = PolicyOidPart.Type(2);
                public static readonly PolicyOidPart ADRValidacao = PolicyOidPart.Type(3);
                public static readonly PolicyOidPart ADRCompleta = PolicyOidPart.Type(4);
                public static readonly PolicyOidPart ADRArquivamento = PolicyOidPart.Type(5);
            }

            #endregion ICP-Brasil signature policy arcs

            #region CMS dados encapsulados OIDs

            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-1.0
            /// </summary>
            public static readonly String CadesAdrBasicaV10 = "" + Prefix + CMSVersion.V1_0 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-1.1
            /// </summary>
            public static readonly String CadesAdrBasicaV11 = "" + Prefix + CMSVersion.V1_1 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-2.0
            /// </summary>
            public static readonly String CadesAdrBasicaV20 = "" + Prefix + CMSVersion.V2_0 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-2.1
            /// </summary>
            public static readonly String CadesAdrBasicaV21 = "" + Prefix + CMSVersion.V2_1 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-2.2
            /// </summary>
            public static readonly String CadesAdrBasicaV22 = "" + Prefix + CMSVersion.V2_2 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-2.3
            /// </summary>
            public static readonly String CadesAdrBasicaV23 = "" + Prefix + CMSVersion.V2_3 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Basica v-2.4
            /// </summary>
            public static readonly String CadesAdrBasicaV24 = "" + Prefix + CMSVersion.V2_4 + CADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-1.0
            /// </summary>
            public static readonly String CadesAdrTempoV10 = "" + Prefix + CMSVersion.V1_0 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-1.1
            /// </summary>
            public static readonly String CadesAdrTempoV11 = "" + Prefix + CMSVersion.V1_1 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-2.0
            /// </summary>
            public static readonly String CadesAdrTempoV20 = "" + Prefix + CMSVersion.V2_0 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-2.1
            /// </summary>
            public static readonly String CadesAdrTempoV21 = "" + Prefix + CMSVersion.V2_1 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-2.2
            /// </summary>
            public static readonly String CadesAdrTempoV22 = "" + Prefix + CMSVersion.V2_2 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-2.3
            /// </summary>
            public static readonly String CadesAdrTempoV23 = "" + Prefix + CMSVersion.V2_3 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Tempo v-2.4
            /// </summary>
            public static readonly String CadesAdrTempoV24 = "" + Prefix + CMSVersion.V2_4 + CADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-1.0
            /// </summary>
            public static readonly String CadesAdrValidacaoV10 = "" + Prefix + CMSVersion.V1_0 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-1.1
            /// </summary>
            public static readonly String CadesAdrValidacaoV11 = "" + Prefix + CMSVersion.V1_1 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-2.0
            /// </summary>
            public static readonly String CadesAdrValidacaoV20 = "" + Prefix + CMSVersion.V2_0 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-2.1
            /// </summary>
            public static readonly String CadesAdrValidacaoV21 = "" + Prefix + CMSVersion.V2_1 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-2.2
            /// </summary>
            public static readonly String CadesAdrValidacaoV22 = "" + Prefix + CMSVersion.V2_2 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-2.3
            /// </summary>
            public static readonly String CadesAdrValidacaoV23 = "" + Prefix + CMSVersion.V2_3 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Validacao v-2.4
            /// </summary>
            public static readonly String CadesAdrValidacaoV24 = "" + Prefix + CMSVersion.V2_4 + CADES + AttributeTypes.ADRValidacao;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-1.0
            /// </summary>
            public static readonly String CadesAdrCompletaV10 = "" + Prefix + CMSVersion.V1_0 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-1.1
            /// </summary>
            public static readonly String CadesAdrCompletaV11 = "" + Prefix + CMSVersion.V1_1 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-2.0
            /// </summary>
            public static readonly String CadesAdrCompletaV20 = "" + Prefix + CMSVersion.V2_0 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-2.1
            /// </summary>
            public static readonly String CadesAdrCompletaV21 = "" + Prefix + CMSVersion.V2_1 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-2.2
            /// </summary>
            public static readonly String CadesAdrCompletaV22 = "" + Prefix + CMSVersion.V2_2 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-2.3
            /// </summary>
            public static readonly String CadesAdrCompletaV23 = "" + Prefix + CMSVersion.V2_3 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Completa v-2.4
            /// </summary>
            public static readonly String CadesAdrCompletaV24 = "" + Prefix + CMSVersion.V2_4 + CADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.0
            /// </summary>
            public static readonly String CadesAdrArquivamentoV20 = "" + Prefix + CMSVersion.V2_0 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.1
            /// </summary>
            public static readonly String CadesAdrArquivamentoV21 = "" + Prefix + CMSVersion.V2_1 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.2
            /// </summary>
            public static readonly String CadesAdrArquivamentoV22 = "" + Prefix + CMSVersion.V2_2 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.3
            /// </summary>
            public static readonly String CadesAdrArquivamentoV23 = "" + Prefix + CMSVersion.V2_3 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.4
            /// </summary>
            public static readonly String CadesAdrArquivamentoV24 = "" + Prefix + CMSVersion.V2_4 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil CAdES-ADR-Arquivamento v-2.5
            /// </summary>
            public static readonly String CadesAdrArquivamentoV25 = "" + Prefix + CMSVersion.V2_5 + CADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-1.0
            /// </summary>
            public static readonly String XadesAdrBasicaV10 = "" + Prefix + CMSVersion.V1_0 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-1.1
            /// </summary>
            public static readonly String XadesAdrBasicaV11 = "" + Prefix + CMSVersion.V1_1 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-1.2
            /// </summary>
            public static readonly String XadesAdrBasicaV12 = "" + Prefix + CMSVersion.V1_2 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.0
            /// </summary>
            public static readonly String XadesAdrBasicaV20 = "" + Prefix + CMSVersion.V2_0 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.1
            /// </summary>
            public static readonly String XadesAdrBasicaV21 = "" + Prefix + CMSVersion.V2_1 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.2
            /// </summary>
            public static readonly String XadesAdrBasicaV22 = "" + Prefix + CMSVersion.V2_2 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.3
            /// </summary>
            public static readonly String XadesAdrBasicaV23 = "" + Prefix + CMSVersion.V2_3 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.4
            /// </summary>
            public static readonly String XadesAdrBasicaV24 = "" + Prefix + CMSVersion.V2_4 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Basica v-2.5
            /// </summary>
            public static readonly String XadesAdrBasicaV25 = "" + Prefix + CMSVersion.V2_5 + XADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-1.0
            /// </summary>
            public static readonly String XadesAdrTempoV10 = "" + Prefix + CMSVersion.V1_0 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-1.1
            /// </summary>
            public static readonly String XadesAdrTempoV11 = "" + Prefix + CMSVersion.V1_1 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-1.2
            /// </summary>
            public static readonly String XadesAdrTempoV12 = "" + Prefix + CMSVersion.V1_2 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.0
            /// </summary>
            public static readonly String XadesAdrTempoV20 = "" + Prefix + CMSVersion.V2_0 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.1
            /// </summary>
            public static readonly String XadesAdrTempoV21 = "" + Prefix + CMSVersion.V2_1 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.2
            /// </summary>
            public static readonly String XadesAdrTempoV22 = "" + Prefix + CMSVersion.V2_2 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.3
            /// </summary>
            public static readonly String XadesAdrTempoV23 = "" + Prefix + CMSVersion.V2_3 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.4
            /// </summary>
            public static readonly String XadesAdrTempoV24 = "" + Prefix + CMSVersion.V2_4 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Tempo v-2.5
            /// </summary>
            public static readonly String XadesAdrTempoV25 = "" + Prefix + CMSVersion.V2_5 + XADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Completa v-2.3
            /// </summary>
            public static readonly String XadesAdrCompletaV23 = "" + Prefix + CMSVersion.V2_3 + XADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Completa v-2.4
            /// </summary>
            public static readonly String XadesAdrCompletaV24 = "" + Prefix + CMSVersion.V2_4 + XADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Completa v-2.5
            /// </summary>
            public static readonly String XadesAdrCompletaV25 = "" + Prefix + CMSVersion.V2_5 + XADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Arquivamento v-2.3
            /// </summary>
            public static readonly String XadesAdrArquivamentoV23 = "" + Prefix + CMSVersion.V2_3 + XADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Arquivamento v-2.4
            /// </summary>
            public static readonly String XadesAdrArquivamentoV24 = "" + Prefix + CMSVersion.V2_4 + XADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil XAdES-ADR-Arquivamento v-2.5
            /// </summary>
            public static readonly String XadesAdrArquivamentoV25 = "" + Prefix + CMSVersion.V2_5 + XADES + AttributeTypes.ADRArquivamento;

            #endregion CMS dados encapsulados OIDs

            #region Atributos Assinado

            /// <summary>
            /// OID for signer-attributes-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanCertificadoPessoaFisicaDadosBasicos = "" + Prefix + PrefixCertificateA3 + ".1.1";

            /// <summary>
            /// OID for signer-attributes-v2 (SAN) single attribute (name of the person responsible)
            /// </summary>
            public static readonly String SanCertificadoPessoaJuridicaNomeResponsavel = "" + Prefix + PrefixCertificateA3 + ".2.3";

            /// <summary>
            /// OID for signer-attributes-v2 (SAN) single attribute (CNPJ)
            /// </summary>
            public static readonly String SanCertificadoPessoaJuridicaNumeroCNPJ = "" + Prefix + PrefixCertificateA3 + ".2.1";

            /// <summary>
            /// OID SignerAttributes attribute-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanCertificadoPessoaJuridicaDadosResponsavel = "" + Prefix + PrefixCertificateA3 + ".2.2";

            /// <summary>
            /// OID for signer-attributes-v2 (SAN) single attribute (electoral data)
            /// </summary>
            public static readonly String SanCertificadoPessoaFisicaDadosEleitorais = "" + Prefix + PrefixCertificateA3 + ".1.3";

            /// <summary>
            /// OID for signer-attributes-v2 (SAN) single attribute (INSS number)
            /// </summary>
            public static readonly String SanCertificadoPessoaFisicaNumeroINSS = "" + Prefix + PrefixCertificateA3 + ".1.2";

            /// <summary>
            /// OID for SignerAttributes attribute-v2 (SAN) single attribute (INSS number)
            /// </summary>
            public static readonly String SanCertificadoPessoaJuridicaNumeroINSS = "" + Prefix + PrefixCertificateA3 + ".2.2";

            /// <summary>
            /// OID for SignerAttributes (SAN) single attribute
            /// </summary>
            public static readonly String SanCertificadoPessoaJuridicaNomeEmpresarial = "" + Prefix + PrefixCertificateA3 + ".2.5";

            /// <summary>
            /// OID for SignerAttributes attribute-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanCertificadoPessoaFisicaNumeroRegistroIdentidadeCivil = "" + Prefix + PrefixCertificateA3 + ".1.4";

            /// <summary>
            /// OID for SignerAttributes attribute-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanCertificadoPessoaFisicaNumeroSigepe = "" + Prefix + PrefixCertificateA3 + ".1.5";

            /// <summary>
            /// OID for the root of the Declaração de Práticas de Certificação
            /// </summary>
            public static readonly string RootCertificateDeclarationPractices = Prefix + PrefixCertificateDeclarationPractices + ".0";
            /// <summary>
            /// OID for SignerAttributes attribute-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanInscricaoOab = "" + Prefix + PrefixCertificateA3 + ".1.5.3";
            /// <summary>
            /// OID for SignerAttributes attribute-v2 (SAN) single attribute
            /// </summary>
            public static readonly String SanNomeSocial = "" + Prefix + PrefixCertificateA3 + ".1.3.0";
            #endregion
            #region PDF dados encapsulados OIDs

            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Basica v-1.0
            /// </summary>
            public static readonly String PadesAdrBasicaV10 = "" + Prefix + CMSVersion.V1_0 + PADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Basica v-1.1
            /// </summary>
            public static readonly String PadesAdrBasicaV11 = "" + Prefix + CMSVersion.V1_1 + PADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Basica v-1.2
            /// </summary>
            public static readonly String PadesAdrBasicaV12 = "" + Prefix + CMSVersion.V1_2 + PADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Basica v-1.3
            /// </summary>
            public static readonly String PadesAdrBasicaV13 = "" + Prefix + CMSVersion.V1_3 + PADES + AttributeTypes.ADRBasica;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Tempo v-1.0
            /// </summary>
            public static readonly String PadesAdrTempoV10 = "" + Prefix + CMSVersion.V1_0 + PADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Tempo v-1.1
            /// </summary>
            public static readonly String PadesAdrTempoV11 = "" + Prefix + CMSVersion.V1_1 + PADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Tempo v-1.2
            /// </summary>
            public static readonly String PadesAdrTempoV12 = "" + Prefix + CMSVersion.V1_2 + PADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Tempo v-1.3
            /// </summary>
            public static readonly String PadesAdrTempoV13 = "" + Prefix + CMSVersion.V1_3 + PADES + AttributeTypes.ADRTempo;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Completa v-1.0
            /// </summary>
            public static readonly String PadesAdrCompletaV10 = "" + Prefix + CMSVersion.V1_0 + PADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Completa v-1.1
            /// </summary>
            public static readonly String PadesAdrCompletaV11 = "" + Prefix + CMSVersion.V1_1 + PADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Completa v-1.2
            /// </summary>
            public static readonly String PadesAdrCompletaV12 = "" + Prefix + CMSVersion.V1_2 + PADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Completa v-1.3
            /// </summary>
            public static readonly String PadesAdrCompletaV13 = "" + Prefix + CMSVersion.V1_3 + PADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Completa v-1.4
            /// </summary>
            public static readonly String PadesAdrCompletaV14 = "" + Prefix + CMSVersion.V1_4 + PADES + AttributeTypes.ADRCompleta;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Arquivamento v-1.0
            /// </summary>
            public static readonly String PadesAdrArquivamentoV10 = "" + Prefix + CMSVersion.V1_0 + PADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Arquivamento v-1.1
            /// </summary>
            public static readonly String PadesAdrArquivamentoV11 = "" + Prefix + CMSVersion.V1_1 + PADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Arquivamento v-1.2
            /// </summary>
            public static readonly String PadesAdrArquivamentoV12 = "" + Prefix + CMSVersion.V1_2 + PADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Arquivamento v-1.3
            /// </summary>
            public static readonly String PadesAdrArquivamentoV13 = "" + Prefix + CMSVersion.V1_3 + PADES + AttributeTypes.ADRArquivamento;
            /// <summary>
            /// OID for CMS data encapsulada na codificação ICP Brasil PAdES-ADR-Arquivamento v-1.4
            /// </summary>
            public static readonly String PadesAdrArquivamentoV14 = "" + Prefix + CMSVersion.V1_4 + PADES + AttributeTypes.ADRArquivamento;

            #endregion PDF dados encapsulados OIDs
        }

        #endregion

        #region X509 v3 authentication Info Access
        /// <summary>
        /// OID for X509 Authentication Info Access
        /// </summary>
        public static readonly String AuthenticationInfoAttribute = "2.5.63.10.1";
        #endregion
        #region Access Identity Attribute Attribute
        /// <summary>
        /// OID for Access Identity attribute
        /// </summary>
        public static readonly String AccessIdentityAttribute = "1.3.6.1.5.5.7.10.1";
        #endregion
        #region Role Attribute
        /// <summary>
        /// OID for Role attribute
        /// </summary>
        public static readonly String RoleAttribute = "";
        #endregion
    }
}
