using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Application-wide constant values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Length of thumbprints represented by hex strings.
        /// </summary>
        public const int ThumbprintStrLength = 64;

        /// <summary>
        /// The maximum length of the BioPortal ID.
        /// </summary>
        public const int BioSubjectIdentifierMaxLength = 200;

        /// <summary>
        /// The maximum length for product versions sent by clients.
        /// </summary>
        public const int ProductVersionMaxLength = 30;

        /// <summary>
        /// Starting event ID for entities of this application.
        /// </summary>
        public const int EventIdOffset = 52_500;

        /// <summary>
        /// The name of the metadata in the document which indicates that it was converted to PDF/A.
        /// </summary>
        public const string PdfAConversionMetadataName = "PdfAConversionMetadata";

        /// <summary>
        /// Argument name that contains this sign session id.
        /// </summary>
        public const string SignatureSessionIdUrlArgument = "signatureSessionId";

        /// <summary>
        /// Length, in hex digits, of the message digest.
        /// </summary>
        public const int DocumentDigestStrLength = 64;

        /// <summary>
        /// Length, in hex digits, of the hash value obtained with <see cref="BioSessionDataBlobHashAlgorithm"/>.
        /// </summary>
        public const int BioSessionDataBlobHashLength = 64;

        /// <summary>
        /// The thumbprint algorithm for the site.
        /// </summary>
        public static readonly DigestAlgorithm ThumbprintAlgorithm = DigestAlgorithm.SHA256;

        /// <summary>
        /// The hash algorithm used to generate <see cref="BioSession.DataBlobHash"/>.
        /// </summary>
        public static readonly System.Security.Cryptography.HashAlgorithmName BioSessionDataBlobHashAlgorithm = System.Security.Cryptography.HashAlgorithmName.SHA256;

        /// <summary>
        /// The hash algorith used for digesting documents.
        /// </summary>
        public static readonly HashAlgorithmName DocumentDigestAlgorithm = HashAlgorithmName.SHA256;

        /// <summary>
        /// The hash algorith used for hashing FaceTec images.
        /// </summary>
        public static readonly HashAlgorithmName FaceTecHashAlgorithm = HashAlgorithmName.SHA256;

        /// <summary>
        /// The hash algorith used for hashing FortFace images.
        /// </summary>
        public static readonly HashAlgorithmName FortFaceHashAlgorithm = HashAlgorithmName.SHA512;

        /// <summary>
        /// Document digest algorithm name, to be consumed in standard digest strings (e.g. "sha256=...").
        /// </summary>
        public static readonly string DocumentDigestAlgorithmName = "SHA-256";

        /// <summary>
        /// The current approval model version.
        /// </summary>
        public const int CurrentSignerModelVersion = 3;

        /// <summary>
        /// Accepted metadata names.
        /// </summary>
        public const string MetadataNamePattern = "^[A-Za-z0-9_ -]+$";

        /// <summary>
        /// Length, in bytes, of a nonce.
        /// </summary>
        public const int NonceLength = 16;

        /// <summary>
        /// Length, in hex digits, of a nonce.
        /// </summary>
        public const int NonceHexLength = NonceLength * 2;

        /// <summary>
        /// Default security context used by the API.
        /// </summary>
        public static readonly Guid DefaultSecurityContext = StandardSecurityContexts.PkiBrazil;

        /// <summary>
        /// Encodings accepted by applications for webhook responses.
        /// </summary>
        public static readonly Encoding WebhookResponseEncoding = Encoding.UTF8;

        /// <summary>
        /// Default quota of time allowed to execute a query.   
        /// </summary>
        public static readonly TimeSpan DefaultQueryTimeQuota = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Value that is considered to mean unlimited transactions.
        /// </summary>
        public static readonly int UnlimitedTransactionLimit = -1;

        /// <summary>
        /// Maximum length of a protected callback argument.
        /// </summary>
        public const int ProtectedCallbackArgumentMaxLength = 2048;

        /// <summary>
        /// The default maximum number of timestamp providers to use when attempting timestamping as at least one provider is mandatory
        /// (defaults to 10).
        /// </summary>
        public const int DefaultMaxTimestampProviders = 10;

        /// <summary>
        /// A mock timestamp provider made available by Melsano. 
        /// </summary>
        public const string MelsanoTestTimestampProviderName = "MelsanoTestTsa";

        /// <summary>
        /// Digest algorithms resumed for ease of use.
        /// </summary>
        public static readonly List<DigestAlgorithm> AllDigestAlgorithms = new List<DigestAlgorithm>
        {
            DigestAlgorithm.MD5,
            DigestAlgorithm.SHA1,
            DigestAlgorithm.SHA256, 
            DigestAlgorithm.SHA384, 
            DigestAlgorithm.SHA512,
        };

        /// <summary>
        /// Signature algorithms resumed for ease of use.
        /// </summary>
        public static readonly List<SignatureAlgorithm> AllSignatureAlgorithms = new List<SignatureAlgorithm>
        {
            SignatureAlgorithm.MD5WithRSA,
            SignatureAlgorithm.SHA1WithRSA,
            SignatureAlgorithm.SHA256WithRSA,
            SignatureAlgorithm.SHA384WithRSA,
            SignatureAlgorithm.SHA512WithRSA,
            SignatureAlgorithm.SHA256WithDSA,
            SignatureAlgorithm.SHA1WithDSA,
        };
        
        /// <summary>
        /// Match level ranges used by Bio API predefined constraints
        /// </summary>
        public static class MatchLevelRanges
        {
            /// <summary>
            /// Max FaceTec Enrollment2dValidation min match level (6 = 99.9999%).
            /// </summary>
            public const int MaxEnrollment2dValidationFaceTecMinMatchLevel = 6;
            
            /// <summary>
            /// Max FaceTec Match3d2d min match level (9 = 100.000%).
            /// </summary>
            public const int MaxAuthenticationFaceTecMatch3d2dMinMatchLevel = 9;
            
            /// <summary>
            /// Max FaceTec Match2d2d min match level (6 = 99.9999%).
            /// </summary>
            public const int MaxAuthenticationFaceTecMatch2d2dMinMatchLevel = 6;

            /// <summary>
            /// Max Document Face Match Match2d2d min match level (6 = 99.9999%).
            /// </summary>
            public const int MaxDocumentFaceMatch2d2dMinMatchLevel = 6;
            
            /// <summary>
            /// Max Document Face Match Match3d2d min match level (7 = 99.99999%).
            /// </summary>
            public const int MaxDocumentFaceMatch3d2dMinMatchLevel = 7;
            
            /// <summary>
            /// Max Authentication Low Quality min match level (5 = 99.999%).
            /// </summary>
            public const int MaxLowQualityAuthenticationMatchLevel = 5;
        }

        /// <summary>
        /// Content types supported by the application.
        /// </summary>
        public static class ContentTypes
        {
            /// <summary>
            /// Content type of Portable Document Format (PDF) documents.
            /// </summary>
            public const string Pdf = "application/pdf";

            /// <summary>
            /// Content type of eXtensible Markup Language (XML) documents.
            /// </summary>           
            public const string XmlApplication = "application/xml";

            /// <summary>
            /// Content type of eXtensible Markup Language (XML) documents.
            /// </summary>           
            public const string XmlText = "text/xml";

            /// <summary>
            /// Content type of PKCS #7.
            /// </summary>
            public const string Pkcs7Signature = "application/pkcs7-signature";

            /// <summary>
            /// Content-Type for certificates.
            /// </summary>
            public const string PKCertificate = "application/pkix-cert";

            /// <summary>
            /// Content type of a byte stream.
            /// </summary>           
            public const string OctetStream = "application/octet-stream";

            /// <summary>
            /// Content type to be specified when a response should be a simple stamp token.
            /// </summary>
            public const string Timestamp = "application/vnd.etsi.timestamp-token";

            /// <summary>
            /// Content type to be specified when a response should be a timestamp request.
            /// </summary>
            public const string TimestampRequest = "application/timestamp-query";

            /// <summary>
            /// Content type to be specified when a response should be a RFC3161 timestamp response.
            /// </summary>
            public const string TimestampResponse = "application/timestamp-reply";

            /// <summary>
            /// Content type to be specified when a response should be a certificate.
            /// </summary>
            public const string Certificate = "application/pkix-cert";

            /// <summary>
            /// Content Type for TXT.
            /// </summary>
            public const string Txt = "text/plain";

            /// <summary>
            /// Content Type for PNG.
            /// </summary>
            public const string Png = "image/png";

            /// <summary>
            /// Legacy content type for JPG.
            /// </summary>
            public const string LegacyJpg = "image/jpg";

            /// <summary>
            /// Content type for JPEG/JPG.
            /// </summary>
            public const string Jpeg = "image/jpeg";

            /// <summary>
            /// Content type for JS.
            /// </summary>
            public const string Javascript = "text/javascript";

            /// <summary>
            /// Content type for WebAssembly.
            /// </summary>
            public const string Wasm = "application/wasm";

            /// <summary>
            /// Content for CSV.
            /// </summary>
            public const string Csv = "text/csv";

            /// <summary>
            /// Content for JSON.
            /// </summary>
            public const string Json = "application/json";

            /// <summary>
            /// Content type for ZIP file.
            /// </summary>
            public const string Zip = "application/zip";

            /// <summary>
            /// Legacy content type for ZIP file.
            /// </summary>
            public const string LegacyZip = "application/x-zip-compressed";

            /// <summary>
            /// Returns whether the type is a PDF type.
            /// </summary>
            /// <param name="type">Content type.</param>
            public static bool IsPdf(string type)
            {
                // Case-insensitive exact match, so parameters such as "application/pdf; charset=x"
                // do not match. A null type throws NullReferenceException.
                return type.Equals(Pdf, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns whether the type is a XML type.
            /// </summary>
            /// <param name="type">Content type.</param>
            public static bool IsXml(string type)
            {
                // Both XML media types are accepted, case-insensitively. A null type throws.
                return type.Equals(XmlApplication, StringComparison.OrdinalIgnoreCase) || type.Equals(XmlText, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns whether the type is a PKCS#7 type.
            /// </summary>
            /// <param name="type">Content type.</param>
            public static bool IsPkcs7(string type)
            {
                // A substring match, so "application/pkcs7-signature", "application/pkcs7-mime"
                // and any other type containing "pkcs7" all match.
                return type.Contains("pkcs7", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// File extensions understood by the application.
        /// </summary>
        public static class Extensions
        {
            /// <summary>
            /// File extension for PDF files.
            /// </summary>
            public const string Pdf = ".pdf";

            /// <summary>
            /// File extension for CMS / PKCS#7 signature files.
            /// </summary>
            public const string P7s = ".p7s";

            /// <summary>
            /// File extension for XML files.
            /// </summary>
            public const string Xml = ".xml";

            /// <summary>
            /// File extension for TXT files.
            /// </summary>
            public const string Txt = ".txt";

            /// <summary>
            /// File extension for DER-encoded certificates.
            /// </summary>
            public const string Certificate = ".cer";

            /// <summary>
            /// File extension for RFC3161 timestamp (or simple timestamp) token files.
            /// </summary>
            public const string Timestamp = ".tst";

            /// <summary>
            /// File extension for RFC3161 timestamp (or simple timestamp) request files.
            /// </summary>
            public const string TimestampRequest = ".tsq";

            /// <summary>
            /// File extension for RFC3161 timestamp (or simple timestamp) response files.
            /// </summary>
            public const string TimestampResponse = ".tsr";

            /// <summary>
            /// File extension for DER-encoded files.
            /// </summary>
            public const string Ber = ".ber";

            /// <summary>
            /// File extension for binary files.
            /// </summary>
            public const string Bin = ".bin";
        }

        /// <summary>
        /// CORS policies.
        /// </summary>
        public static class CorsPolicies
        {
            /// <summary>
            /// Allows all types of requests.
            /// </summary>
            public const string AllowAll = "AllowAll";
        }

        /// <summary>Custom headers.</summary>
        public static class Headers
        {
            /// <summary>
            /// Name of the header containing the signature session token.
            /// </summary>
            public const string SignatureSessionToken = "X-Signature-Session-Token";

            /// <summary>
            /// Name of the header containing the encrypted state of the Bio API Session.
            /// </summary>
            public const string BioApiSessionState = "X-Bio-Api-Session-State";

            /// <summary>
            /// Name of the header containing the request's context tags.
            /// </summary>
            public const string RequestTags = "X-Context-Tags";

            /// <summary>
            /// Name of the header containing the client's current TELRETO version.
            /// </summary>
            public const string ClientVersion = "X-TelreTo-Client";
        }

        /// <summary>
        /// CSP policies used by this application.
        /// </summary>
        public static class HeaderPolicySets
        {
            /// <summary>
            /// Policy required to use the FaceTec Browser SDK embedded version.
            /// </summary>
            public const string FaceTecBrowserSdk = "FaceTecBrowserSdk";
        }
    }
}
