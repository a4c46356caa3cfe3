using System;
using System.Collections.Generic;
using BC = Org.BouncyCastle;
using Melsano.Pki.Asn1;

namespace Melsano.Pki
{
    /// <summary>
    /// A generator of X.509 certificate extensions 
    /// </summary>
	public class X509ExtensionsGenerator
	{
        /// <summary>
        /// Every Add method writes into this one BouncyCastle generator, so the order of the Add
        /// calls is the order of the extensions in the output.
        /// </summary>
        private BC.Asn1.X509.X509ExtensionsGenerator bcGenerator;

        /// <summary>
        /// Builds a new X509ExtensionsGenerator
        /// </summary>
		public X509ExtensionsGenerator()
		{
			// A fresh generator starts empty, so Generate on a new instance yields an empty
			// extension set.
			bcGenerator = new BC.Asn1.X509.X509ExtensionsGenerator();
		}

        /// <summary>
        /// Generates the certificate extensions
        /// </summary>
        /// <returns>The certificate extensions</returns>
		public X509Extensions Generate()
		{
			// The BouncyCastle extension set is converted to this library's X509Extensions type so
			// callers never handle BouncyCastle types directly.
			return X509Extensions.GetInstance(bcGenerator.Generate());
		}

        /// <summary>
        /// Adds a CRL distribution point extension pointing to the URI provided
        /// </summary>
        /// <param name="crlUri">The CRL distribution point URI</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddCrlDistributionPoints(Uri crlUri, bool isCritical = false)
        {
            // Wraps the single URI in a one-element array, so one URI and a list of URIs produce
            // the same encoding.
            AddCrlDistributionPoints(new Uri[] { crlUri }, isCritical);
        }

        /// <summary>
        /// Adds a CRL distribution point extension pointing to the URIs provided
        /// </summary>
        /// <param name="crlUris">The CRL distribution point URIs</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddCrlDistributionPoints(IEnumerable<Uri> crlUris, bool isCritical = false)
        {
            // Each URI in the sequence becomes one distribution point entry in the encoded
            // extension.
            var asn1crlDistributionPoints = ExtensionsEncoder.EncodeCrlDistributionPoints(crlUris);
            // BouncyCastle rejects a second extension with the same OID, so calling this twice on
            // one generator throws.
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.CrlDistributionPoints, isCritical, asn1crlDistributionPoints);
        }

        /// <summary>
        /// Adds an issuing distribution point extension
        /// </summary>
        /// <param name="uri">The CRL distribution point URI</param>
        /// <param name="dpConstraint">The type of certificates that are revoked by the CRL where the extension is placed</param>
        /// <param name="isIndirectCrl">If the CRL is marked as an indirect CRL</param>
        /// <param name="onlyReasons">Specifies why the CRL is provided; empty means it covers all reasons</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddIssuingDistributionPoint(Uri uri, DistributionPointConstraints dpConstraint, bool isIndirectCrl = false, IEnumerable<RevocationReasons> onlyReasons = null, bool isCritical = false)
        {
            // A null onlyReasons is passed through unchanged; per the parameter description, an
            // empty reason set means the CRL covers all reasons.
            var idpExt = ExtensionsEncoder.EncodeIssuingDistributionPoint(uri, dpConstraint, isIndirectCrl, onlyReasons);
            // This extension belongs in a CRL rather than a certificate, and its encoding depends
            // on the constraint and indirect-CRL flag passed in.
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.IssuingDistributionPoint, isCritical, idpExt);
        }

        /// <summary>
        /// Adds a certificate policies extension
        /// </summary>
        /// <param name="policies">A sequence of PolicyInformation, each one containing a PolicyIdentifier followed by optional PolicyQualificators</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddCertificatePolicies(IEnumerable<CertificatePolicyEntry> policies, bool isCritical = false)
		{
			var asn1policies = ExtensionsEncoder.EncodeCertificatePolicies(policies);
			bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.CertificatePolicies, isCritical, asn1policies);
		}

        /// <summary>
        /// Adds a key usage extension
        /// </summary>
        /// <param name="keyUsage">The key usage</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
		public void AddKeyUsage(KeyUsage keyUsage, bool isCritical = false)
		{
			// The enum's integer value is used directly as the key-usage bit mask, so KeyUsage
			// members must carry the BouncyCastle bit values and combine with bitwise OR.
			var ext = new BC.X509.X509KeyUsage((int)keyUsage);
			bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.KeyUsage, isCritical, ext);
		}

        /// <summary>
        /// Adds an extended key usage extension
        /// </summary>
        /// <param name="extendedKeyUsage">The extended key usage</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddExtendedKeyUsage(ExtendedKeyUsage extendedKeyUsage, bool isCritical = false)
		{
			var asn1extKeyUsage = ExtensionsEncoder.EncodeExtendedKeyUsage(extendedKeyUsage);
			bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.ExtendedKeyUsage, isCritical, asn1extKeyUsage);
		}

        /// <summary>
        /// Adds an authority info access extension
        /// </summary>
        /// <param name="authorityInfoAccessEntries">The list of authority info access entries</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddAuthorityInfoAccess(IEnumerable<AuthorityInfoAccessEntry> authorityInfoAccessEntries, bool isCritical = false)
		{
			var asn1authInfoAccess = ExtensionsEncoder.EncodeAuthorityInfoAccess(authorityInfoAccessEntries);
			bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.AuthorityInfoAccess, isCritical, asn1authInfoAccess);
		}

        /// <summary>
        /// Adds a subject key identifier extension from an specific public key
        /// </summary>
        /// <param name="subjectPublicKey">The subject public key</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddSubjectKeyIdentifier(PublicKey subjectPublicKey, bool isCritical = false)
        {
            // The identifier is derived by BouncyCastle from the encoded public key structure, so
            // the same key always yields the same identifier.
            var subjectKeyId = new BC.Asn1.X509.SubjectKeyIdentifier(subjectPublicKey.GetAsn1());
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.SubjectKeyIdentifier, isCritical, subjectKeyId);
        }

        /// <summary>
        /// Adds a subject key identifier extension from a specified ID
        /// </summary>
        /// <param name="subjectKeyId">The subject key id</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddSubjectKeyIdentifier(byte[] subjectKeyId, bool isCritical = false)
        {
            // The bytes are used exactly as given, so the caller must make them match the key
            // identifiers used elsewhere in the chain.
            var idAsn1 = new BC.Asn1.X509.SubjectKeyIdentifier(subjectKeyId);
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.SubjectKeyIdentifier, isCritical, idAsn1);
        }

        /// <summary>
        /// Adds an authority key identifier extension from an specific public key
        /// </summary>
        /// <param name="authorityPublicKey">The authority public key</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddAuthorityKeyIdentifier(PublicKey authorityPublicKey, bool isCritical = false)
        {
            // Only the key identifier field is filled in; the issuer name and serial number fields
            // are left out.
            var authorityKeyId = new BC.Asn1.X509.AuthorityKeyIdentifier(authorityPublicKey.GetAsn1());
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.AuthorityKeyIdentifier, isCritical, authorityKeyId);
        }

        /// <summary>
        /// Adds an authority key identifier extension from a specified ID
        /// </summary>
        /// <param name="authorityKeyId">The authority key id</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddAuthorityKeyIdentifier(byte[] authorityKeyId, bool isCritical = false)
        {
            // Only the key identifier field is set from these bytes, so it must equal the issuer's
            // subject key identifier for path building to match.
            var idAsn1 = new BC.Asn1.X509.AuthorityKeyIdentifier(authorityKeyId);
            bcGenerator.AddExtension(BC.Asn1.X509.X509Extensions.AuthorityKeyIdentifier, isCritical, idAsn1);
        }

        /// <summary>
        /// Adds a custom extension to the certificate
        /// </summary>
        /// <typeparam name="T">The type of the value to be inserted in the extension</typeparam>
        /// <param name="oid">The OID of the extension to be added</param>
        /// <param name="value">The value to be DER-encoded and placed in the extension</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddCustomExtension<T>(string oid, T value, bool isCritical = false)
        {
            // The value is DER-encoded first, so T must be a type Asn1Util.DerEncode can encode.
            byte[] encodedValue = Asn1Util.DerEncode(value);
            AddRawCustomExtension(oid, encodedValue, isCritical);
        }

        /// <summary>
        /// Adds a custom extension to the certificate
        /// </summary>
        /// <param name="oid">The OID of the extension to be added</param>
        /// <param name="encodedValue">The raw value to be placed in the extension</param>
        /// <param name="isCritical">True if the extension is critical or false otherwise</param>
        public void AddRawCustomExtension(string oid, byte[] encodedValue, bool isCritical = false)
        {
            // The bytes go into the extension's OCTET STRING unchanged, and a malformed OID string
            // makes the DerObjectIdentifier constructor throw.
            bcGenerator.AddExtension(new BC.Asn1.DerObjectIdentifier(oid), isCritical, encodedValue);
        }
	}
}
