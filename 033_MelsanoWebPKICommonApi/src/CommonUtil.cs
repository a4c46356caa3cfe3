/*
 * Static helpers that format dates for JSON, compare RSA public keys, decode certificates and
 * public keys, load XML and choose the element ids to sign, build CSRs and X.509 names, match
 * domains against patterns, pick free file names and install CA certificates. Most of the decoding
 * and parsing helpers rewrap library failures as WebPkiException with an ErrorCodes value, so
 * callers handle one exception type. CSR creation takes two calls in order: GenerateCSRToSign
 * returns the bytes to sign, the caller signs them with SHA-256 and RSA, and GenerateCsr or
 * GenerateCsrObject then joins those same bytes with the signature.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Melsano.WebPKI.API;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;

namespace Melsano.WebPki.CommonApi
{
    public static class CommonUtil
    {
        /// <summary>
        /// Both algorithm lists are created once and the same instance is returned on every access,
        /// so adding or removing items changes them for every caller.
        /// </summary>
        public static List<DigestAlgorithm> AllDigestAlgorithms { get; } = new List<DigestAlgorithm> {
            DigestAlgorithm.MD5, DigestAlgorithm.SHA1, DigestAlgorithm.SHA256, DigestAlgorithm.SHA384, DigestAlgorithm.SHA512 };

        public static List<SignatureAlgorithm> AllSignatureAlgorithms { get; } = new List<SignatureAlgorithm> {
            SignatureAlgorithm.MD5WithRSA, SignatureAlgorithm.SHA1WithRSA, SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA384WithRSA,
            SignatureAlgorithm.SHA512WithRSA, SignatureAlgorithm.SHA256WithDSA, SignatureAlgorithm.SHA1WithDSA };

        static JsonSerializerSettings _jsonSerializerSettings = null;
        /// <summary>
        /// Built on first access and then reused, so any change a caller makes to the returned
        /// settings affects all later serialization; enums are written as their names by
        /// StringEnumConverter.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettings
        {
            get
            {
                if (_jsonSerializerSettings == null)
                {
                    _jsonSerializerSettings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelizerContractResolver()
                    };
                    _jsonSerializerSettings.Converters.Add(new StringEnumConverter());
                }
                return _jsonSerializerSettings;
            }
        }

        /// <summary>
        /// Gives 14 digits (year, month, day, hour, minute, second) with no separators and no zone;
        /// the DateTime is formatted as it is, without converting its Kind.
        /// </summary>
        public static string ToJson(this DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// A null date stays null rather than turning into a string.
        /// </summary>
        public static string ToJson(this DateTime? date)
        {
            if (!date.HasValue) return null;
            return ToJson(date.Value);
        }

        public static bool RsaPublicParametersAreEquivalent(RSAParameters a, RSAParameters b)
        {

            //2016-11-02 after key was regenerated, the new certifiate shared
            //the same modulus but not the same exponent. this prevented the
            //user from signing. we believe this to happen because of some
            //bug in MSCAPI and started checking only the modulus.
            //from now on, we will check both exponents and modulus considering
            //truncated leading zeros.

            var aExponent = ParseRsaInteger(a.Exponent);
            var bExponent = ParseRsaInteger(b.Exponent);

            var aModulus = ParseRsaInteger(a.Modulus);
            var bModulus = ParseRsaInteger(b.Modulus);

            // Comparison is by numeric value, so an exponent given as 00 01 00 01 equals one given
            // as 01 00 01.
            return aExponent == bExponent && aModulus == bModulus;
        }


        /// <summary>
        /// Treats content as an unsigned big-endian number: BigInteger expects little-endian two's
        /// complement, so a zero byte is put in front and the array reversed, making the zero the
        /// sign byte. For example 80 becomes 00 80, reversed 80 00, read as 128 rather than -128.
        /// </summary>
        public static BigInteger ParseRsaInteger(byte[] content)
        {
            return new BigInteger(new byte[1].Concat(content).Reverse().ToArray());
        }

        public static bool IsNullOrEmpty(this byte[] data)
        {
            return (data == null || data.Length == 0);
        }

        /// <summary>
        /// Accepts DER bytes or a string; every failure, including the wrong-type case, reaches the
        /// caller as "Error decoding certificate" with the cause as inner exception.
        /// </summary>
        public static PKCertificate DecodeCertificate(object o)
        {
            try
            {
                if (o is byte[])
                {
                    return PKCertificate.Decode((byte[])o);
                }
                else if (o is string)
                {
                    return PKCertificate.Decode((string)o);
                }
                else
                {
                    throw new WebPkiException("DecodeCertificate argument o is not byte[] nor string", ErrorCodes.DecodeError);
                }
            }
            catch (Exception e)
            {
                throw new WebPkiException("Error decoding certificate", e, ErrorCodes.DecodeError);
            }
        }

        /// <summary>
        /// Each string is tried first as a single certificate and then as a PKCS#7 store whose
        /// certificates are all added; strings that fail both are skipped without error. Output
        /// keeps input order, and null or empty input gives an empty list.
        /// </summary>
        public static List<PKCertificate> DecodeCertificates(IEnumerable<string> certificates)
        {
            var ret = new List<PKCertificate>();
            if (certificates == null || !certificates.Any())
            {
                return ret;
            }
            foreach (var c in certificates)
            {
                try
                {
                    var decCert = DecodeCertificate(c);
                    ret.Add(decCert);
                    continue;
                }
                catch { }
                try
                {
                    var certStore = Pkcs7CertificateStore.Decode(c);
                    ret.AddRange(certStore.Certificates);
                    continue;
                }
                catch { }
            }
            return ret;
        }

        public static XmlDocument LoadXml(byte[] content)
        {
            using (var m = new MemoryStream(content))
            {
                var d = new XmlDocument();
                // Keeps whitespace nodes so the document keeps its text as given, which matters
                // when a signature is computed over it.
                d.PreserveWhitespace = true;
                try
                {
                    d.Load(m);
                    return d;
                }
                catch (Exception ex)
                {
                    // Only parse errors are wrapped; null content fails earlier in the
                    // MemoryStream constructor with ArgumentNullException.
                    throw new WebPkiException("Error parsing xml", ex, ErrorCodes.CommandInvalidParameter);
                }
            }
        }

        /// <summary>
        /// Precedence is explicit id list, then XPath, then the single ToSignElementId; if none is
        /// set it throws CommandParameterNotSet.
        /// </summary>
        public static List<string> GetXmlToSignElementsIds(byte[] xmlContent, SignXmlRequest request)
        {
            if (request.ToSignElementsIds != null && request.ToSignElementsIds.ListAny())
                return request.ToSignElementsIds;
            if (!string.IsNullOrEmpty(request.ToSignElementsXPath))
            {
                var xmlDocument = LoadXml(xmlContent);
                // Registers the request's prefixes so the XPath can use them; without them a
                // prefixed XPath cannot be resolved.
                var nsManager = new System.Xml.XmlNamespaceManager(xmlDocument.NameTable);
                if (request.Namespaces != null && request.Namespaces.ListAny())
                {
                    request.Namespaces.ForEach(n =>
                    {
                        nsManager.AddNamespace(n.Prefix, n.Uri);
                    });
                }
                // Selected elements lacking an Id attribute are dropped, and if none remain the
                // request is rejected rather than returning an empty list.
                var fromXPathList = xmlDocument.SelectNodes(request.ToSignElementsXPath, nsManager)
                    .GetElements()
                    .Where(e => e.HasAttribute("Id"))
                    .Select(e => e.GetAttribute("Id"))
                    .ToList();
                if (!fromXPathList.ListAny())
                    throw new WebPkiException("No elements with an 'Id' attribute were found with the XPath: " + request.ToSignElementsXPath, ErrorCodes.CommandInvalidParameter);
                return fromXPathList;
            }
            if (string.IsNullOrEmpty(request.ToSignElementId))
            {
                throw new WebPkiException("ToSignElementId or ToSignElementsXPath must be informed", ErrorCodes.CommandParameterNotSet);
            }
            else
            {
                return new List<string> { request.ToSignElementId };
            }
        }

        /// <summary>
        /// First step of CSR creation; the returned bytes must be signed by the holder of the
        /// matching private key.
        /// </summary>
        public static byte[] GenerateCSRToSign(RSAParameters rsaParameters)
        {
            var generator = new CsrGenerator();
            generator.SetPublicKeyParameters(rsaParameters);
            return generator.GetToSignBytes();
        }

        public static string GenerateCsr(byte[] toSign, byte[] signature)
        {
            return GenerateCsrObject(toSign, signature).GetPemEncoded();
        }

        public static Csr GenerateCsrObject(byte[] toSign, byte[] signature)
        {

            var generator = new CsrGenerator();
            // The algorithm is fixed, so the signature must be SHA-256 with RSA over exactly the
            // bytes from GenerateCSRToSign.
            generator.SetPrecomputedSignature(SignatureAlgorithm.SHA256WithRSA, signature, toSign);
            return generator.GenerateCsr(true);
        }

        public static Name GenerateX509Name(string subjectDN)
        {
            // The policy names this was written with (OnlyNew, OnlySingleOccurrence) are not in the
            // SDK's NameGeneratorTypePolicies; its printable-when-possible policy is used for both.
            if (!string.IsNullOrEmpty(subjectDN))
                return NameGenerator.GenerateFromDNString(subjectDN, NameGeneratorTypePolicies.Utf8StringsWhenNecessary);
            // With a null or empty DN the name holds only a fixed common name.
            return NameGenerator.GenerateWithCommonNameOnly(
                    "Web PKI CommonAPI CSR",
                    NameGeneratorTypePolicies.Utf8StringsWhenNecessary);
        }

        /// <summary>
        /// Escapes commas and plus signs not already preceded by a backslash; for example a,b\,c
        /// becomes a\,b\,c.
        /// </summary>
        private static string sanitizeX509NameValue(string value)
        {
            foreach (var c in new char[] { ',', '+' })
            {
                if (value.IndexOf(c) >= 0)
                {
                    var regex = "(?<!\\\\)" + Regex.Escape(c.ToString());
                    value = Regex.Replace(value, regex, string.Format("\\{0}", c));
                }
            }
            return value;
        }

        public static DigestAlgorithm ResolveDigestAlgorithm(string identifier)
        {
            DigestAlgorithm algorithmInstance;
            // The identifier is tried first as an OID, then as an algorithm name; only when both
            // fail does it throw AlgorithmNotSupported.
            if (!DigestAlgorithm.TryGetInstanceByOid(identifier, out algorithmInstance) &&
                !DigestAlgorithm.TryGetInstanceByName(identifier, out algorithmInstance))
            {
                throw new WebPkiException("Unknown digest algorithm identifier: " + identifier, ErrorCodes.AlgorithmNotSupported);
            }
            return algorithmInstance;
        }

        static bool isSubnet(string domain, string notation)
        {

            IPAddress ip;
            // Only literal IP addresses can match a subnet pattern; host names always return
            // false.
            if (!IPAddress.TryParse(domain, out ip))
            {
                return false;
            }
            // The leading "!" marks a subnet pattern; the subnet parser takes what follows it.
            return LSubnet.Parse(notation.Substring(1)).Belongs(ip);
        }
        
        /// <summary>
        /// Check if a domain points to the local machine
        /// </summary>
        /// <param name="domain">Domain to be checked</param>
        /// <returns>true if the domain points to the local machine; false otherwise</returns>
        public static bool CheckIsLocalhostDomain(string domain)
        {
            if (String.IsNullOrEmpty(domain))
                return false;

            domain = domain.ToLower();
            return (domain == "localhost" || domain.EndsWith(".localhost") || domain == "127.0.0.1");
        }
        /// <summary>
        /// Both arguments must be non-null. Only the pattern is lowercased; the domain is compared
        /// as passed, so it must be lowercase to match.
        /// </summary>
        public static bool CheckDomainPattern(string domain, string domainPattern)
        {

            if (domainPattern == null)
            {
                throw new ArgumentNullException("domainPattern");
            }

            if (domain == null)
            {
                throw new ArgumentNullException("domain");
            }

            domainPattern = domainPattern.ToLower();

            // subnet
            if (domainPattern.StartsWith("!"))
            {
                return isSubnet(domain, domainPattern);
            }
            // .domain.example should match *.domain.example, www.domain.example and 
            // a.b.domain.example, but not www.domain.example.br or domain.example
            else if (domainPattern.StartsWith(".") && domainPattern.Count(c => c == '.') >= 2)
            {

                // The pattern must have at least two dots to get here; a pattern such as
                // ".example" has one and falls through to the exact comparison.
                return domain.EndsWith(domainPattern);

            }
            else if (domainPattern == ".")
            {

                // any domain
                return domain.EndsWith(domainPattern.Substring(1));

            }
            else
            {

                return domain == domainPattern;

            }
        }

        /// <summary>
        /// If report.pdf exists it tries report (1).pdf, then report (2).pdf, until a free name is
        /// found; a file without extension becomes data (1). The result is only free at the time of
        /// the check.
        /// </summary>
        public static string GetIteratedNonExistingFilePath(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            var fileIterInfo = new FileInfo(fileInfo.FullName);
            var iterCounter = 1;
            while (fileIterInfo.Exists)
            {
                fileIterInfo = new FileInfo(string.Format("{0} ({1}){2}", fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length), iterCounter++, fileInfo.Extension));
            }
            return fileIterInfo.FullName;
        }

        public static Melsano.Pki.PublicKey DecodePublicKey(string publicKeyOrCertContent)
        {
            try
            {
                // Content is read first as a certificate, taking its subject key; any failure
                // falls through to decoding a bare public key, and only that second error is
                // reported.
                return PKCertificate.Decode(publicKeyOrCertContent).SubjectPublicKey;
            }
            catch { }

            try
            {
                return Melsano.Pki.PublicKey.Decode(publicKeyOrCertContent);
            }
            catch (Exception ex)
            {
                throw new WebPkiException("Error decoding public key", ex, ErrorCodes.DecodeError);
            }
        }

        /// <summary>
        /// Maps each padding value to the library's RSA encryption parameters; any other value
        /// throws AlgorithmNotSupported.
        /// </summary>
        public static EncryptionParameters GetEncryptionParameters(EncryptionPadding parameter)
        {
            switch (parameter)
            {
                case EncryptionPadding.RSAEncryptionPkcs1:
                    return RSAEncryption.Pkcs1;
                case EncryptionPadding.RSAEncryptionOaepSHA1:
                    return RSAEncryption.OaepSHA1;
                case EncryptionPadding.RSAEncryptionOaepSHA256:
                    return RSAEncryption.OaepSHA256;
                case EncryptionPadding.RSAEncryptionOaepSHA384:
                    return RSAEncryption.OaepSHA384;
                case EncryptionPadding.RSAEncryptionOaepSHA512:
                    return RSAEncryption.OaepSHA512;
                default:
                    throw new WebPkiException(String.Format("Unknown encryption paramaters: {0}", parameter), ErrorCodes.AlgorithmNotSupported);
            }
        }

        public static void AddCaCertificatesToStore(IEnumerable<PKCertificate> caCertificates)
        {
            if (caCertificates == null || !caCertificates.Any())
            {
                return;
            }

            // CertificateAuthority is the current user's intermediate CA store.
            var store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            foreach (var cert in caCertificates)
            {
                try
                {
                    // Each certificate is added on its own; one that cannot be loaded or added is
                    // skipped and the rest still go in.
                    X509Certificate2 pfxCert = new X509Certificate2(cert.EncodedValue);
                    store.Add(pfxCert);
                }
                catch { }
            }
            store.Close();
        }
    }
}
