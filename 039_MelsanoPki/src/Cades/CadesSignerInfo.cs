using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Cades {

    /// <summary>
    /// A signer in a CAdES signature.
    /// </summary>
    public partial class CadesSignerInfo {

        #region Fields

        /// <summary>
        /// The underlying Asn1 encodable object.
        /// </summary>
        SignerInfo asn1Encodable;

        /// <summary>
        /// The signed attributes list.
        /// </summary>
        List<BC.Asn1.Cms.Attribute> _signedAttributes;

        /// <summary>
        /// The unsigned attributes list.
        /// </summary>
        List<BC.Asn1.Cms.Attribute> _unsignedAttributes;

        /// <summary>
        /// Whether this signer is from a PKCS#7 basic signature.
        /// </summary>
        bool isPkcs7Basic;

        /// <summary>
        /// The X.509 certificate of the signer.
        /// </summary>
        PKCertificate _signingCertificate;

        /// <summary>
        /// The digest algorithm used by the signer.
        /// </summary>
        DigestAlgorithm _digestAlgorithm;

        /// <summary>
        /// The signed attributes raw contents.
        /// </summary>
        byte[] _signedAttributesEncoded;

        /// <summary>
        /// The signature algorithm used by the signer.
        /// </summary>
        SignatureAlgorithm _signatureAlgorithm;

        /// <summary>
        /// The signature value computed by the signer.
        /// </summary>
        byte[] _signatureValue;

        /// <summary>
        /// The signature attributes digest value signed by the signer.
        /// </summary>
        byte[] messageDigest;

        /// <summary>
        /// The value of the CommitmentType attribute (cache).
        /// </summary>
        LazyLoadedValue<CommitmentType> commitmentTypeAttribute;

        /// <summary>
        /// The value of SigningDescription attribute (cache).
        /// </summary>
        LazyLoadedValue<string> signingDescriptionAttribute;

        /// <summary>
        /// The value of ContentType attribute (cache).
        /// </summary>
        LazyLoadedValue<CmsContentType> contentTypeAttribute;

        /// <summary>
        /// The value of MessageDigest attribute (cache).
        /// </summary>
        LazyLoadedValue<byte[]> messageDigestAttribute;

        /// <summary>
        /// The value of SigningCertificate attribute (cache).
        /// </summary>
        LazyLoadedValue<SigningCertificateAttribute> signingCertificateAttribute;

        /// <summary>
        /// The value of the signing certificate digest (cache).
        /// </summary>
        LazyLoadedValue<DigestAlgorithmAndValue> signingCertificateDigest;

        /// <summary>
        /// The signature policy (cache).
        /// </summary>
        LazyLoadedValue<CadesSignaturePolicyInfo> signaturePolicy;

        /// <summary>
        /// The value of the SigningTime attribute (cache).
        /// </summary>
        LazyLoadedValue<DateTimeOffset?> signingTimeAttribute;

        /// <summary>
        /// List of all timestamps over signature (cache).
        /// </summary>
        LazyLoadedValue<List<CadesTimestamp>> signatureTimestampAttribute;

        /// <summary>
        /// The value of the SignerAttribute attribute (cache).
        /// </summary>
        LazyLoadedValue<List<AttributeCertificate>> signerAttributeAttribute;

        /// <summary>
        /// Cached value for the Certificate Values attribute.
        /// </summary>
        LazyLoadedValue<List<PKCertificate>> certValuesAttribute;

        /// <summary>
        /// Cached value for the Revocation Values attribute.
        /// </summary>
        LazyLoadedValue<RevocationValues> revocationValuesAttribute;

        /// <summary>
        /// Cached value for the Complete Certificate References attribute.
        /// </summary>
        LazyLoadedValue<List<CertificateReference>> completeCertificateRefAttribute;

        /// <summary>
        /// Cached value for the Complete Revocation References attribute.
        /// </summary>
        LazyLoadedValue<CompleteRevocationReferences> completeRevocationRefsAttribute;

        /// <summary>
        /// Cached value for the CAdES-C Timestamp attribute.
        /// </summary>
        LazyLoadedValue<List<CadesTimestamp>> cadesCTimestampAttribute;

        /// <summary>
        /// Cached value for the CRL Refs Timestamp attribute.
        /// </summary>
        LazyLoadedValue<List<CadesTimestamp>> certRCRLRefsTimestampAttribute;

        /// <summary>
        /// Cached value for the Archive Timestamp attribute.
        /// </summary>
        LazyLoadedValue<List<CadesTimestamp>> archiveTsAttribute;

        #endregion

        /// <summary>
        /// Both attribute lists start empty rather than null, so callers can add to them before any
        /// attribute is decoded.
        /// </summary>
        internal CadesSignerInfo(SignerInfo original) {
            asn1Encodable = original;
            _signedAttributes = new List<BC.Asn1.Cms.Attribute>();
            _unsignedAttributes = new List<BC.Asn1.Cms.Attribute>();
        }

        /// <summary>
        /// Gets the list of signed attributes. This list can be used to add more signed attributes before
        /// the CAdES signature is generated.
        /// </summary>
        /// <value>The list of signed attributes.</value>
        internal List<BC.Asn1.Cms.Attribute> SignedAttributes {
            // The live list is returned, not a copy, so additions made through it change what this
            // signer carries.
            get { return _signedAttributes; }
            private set { _signedAttributes = value; }
        }

        /// <summary>
        /// Gets the list of unsigned attributes.
        /// </summary>
        /// <value>The list of unsigned attributes.</value>
        internal List<BC.Asn1.Cms.Attribute> UnsignedAttributes {
            get { return _unsignedAttributes; }
            private set { _unsignedAttributes = value; }
        }

        /// <summary>
        /// Gets whether this signer is from a PKCS#7 Basic signature.
        /// </summary>
        /// <value><c>true</c> if this signer is from a PKCS#7 Basic signature; otherwise, <c>false</c>.</value>
        internal bool IsPkcs7Basic {
            // Set from outside by the code that builds the signer; this class never derives it
            // from the attributes.
            get { return isPkcs7Basic; }
            set { isPkcs7Basic = value; }
        }

        /// <summary>
        /// Gets the X.509 certificate of the signer.
        /// </summary>
        /// <value>The X.509 certificate of the signer.</value>
        public PKCertificate SigningCertificate {
            get { return _signingCertificate; }
            internal set { _signingCertificate = value; }
        }

        /// <summary>
        /// Gets the digest algorithm used by the signer.
        /// </summary>
        /// <value>The digest algorithm used by the signer.</value>
        public DigestAlgorithm DigestAlgorithm {
            get { return _digestAlgorithm; }
            internal set { _digestAlgorithm = value; }
        }

        /// <summary>
        /// Gets the signed attributes raw contents. This property is useful to get the exact encoded representation of the
        /// signed attributes.
        /// </summary>
        /// <value>The signed attributes raw contents.</value>
        public byte[] SignedAttributesEncoded {
            get { return _signedAttributesEncoded; }
            internal set { _signedAttributesEncoded = value; }
        }

        /// <summary>
        /// Gets the signature algorithm used by the signer.
        /// </summary>
        /// <value>The signature algorithm used by the signer.</value>
        public SignatureAlgorithm SignatureAlgorithm {
            get { return _signatureAlgorithm; }
            internal set { _signatureAlgorithm = value; }
        }

        /// <summary>
        /// Gets the signature value computed by the signer. 
        /// </summary>
        /// <value>The signature value computed by the signer.</value>
        public byte[] SignatureValue {
            get { return _signatureValue; }
            internal set { _signatureValue = value; }
        }

        internal SignerInfo Asn1Encodable {
            get { return asn1Encodable; }
            private set { asn1Encodable = value; }
        }

        /// <summary>
        /// Stores the digest only; nothing shown here checks it against the MessageDigest
        /// attribute.
        /// </summary>
        internal void SetMessageDigestValue(byte[] messageDigest) {
            this.messageDigest = messageDigest;
        }

        /// <summary>
        /// Returns the most reliable date available or null if all fail.
        /// </summary>
        /// <returns>The date reference if available, or <c>null</c> otherwise.</returns>
        public DateTimeOffset? GetDateReference() {
            // Any failure, including having no date at all, is turned into null here, so callers
            // cannot tell a missing date from a decoding error.
            try {
                bool isCertified;
                return GetDateReference(out isCertified);
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Returns the most reliable date available.
        /// </summary>
        /// <param name="isCertified">Whether the returned date is certified.</param>
        /// <returns>A date reference.</returns>
        /// <exception cref="Exception">Thrown when no date reference is available.</exception>
        public DateTimeOffset GetDateReference(out bool isCertified) {
            // Sources are tried in a fixed order: signature timestamps, then CAdES-C timestamps,
            // then archive timestamps, and only then the unsigned signing time. The first
            // non-empty source wins even if a later one holds an earlier date.
            if (SignatureTimeStamps.Count > 0) {
                isCertified = true;
                // The earliest generation time is used. For example, tokens at 10:05 and 10:02
                // give 10:02.
                return SignatureTimeStamps.Min(ts => ts.GenTime);
            }
            if (CadesCTimestamps.Count > 0) {
                isCertified = true;
                return CadesCTimestamps.Min(ts => ts.GenTime);
            }
            if (ArchiveTimestamps.Count > 0) {
                isCertified = true;
                return ArchiveTimestamps.Min(ts => ts.GenTime);
            }
            // A signing time is asserted by the signer alone and is not vouched for by a timestamp
            // authority, so isCertified is false here.
            if (SigningTime.HasValue) {
                isCertified = false;
                return ((DateTimeOffset) SigningTime);
            }
            // Reached only when no timestamp of any kind and no signing time are present.
            throw new Exception(t.A(1625977949));
        }

        /// <summary>
        /// Gets the commitment type indication attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The commitment type indication attribute value, or <c>null</c> if absent.</returns>
        CommitmentType getCommitmentTypeAttribute() {
            // Only the signed attributes are searched, so a commitment type placed in the unsigned
            // attributes is ignored.
            return CadesEncoding.FindAndDecodeCommitmentTypeAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the signing description attribute value. Returns null if absent.
        /// </summary>
        /// <returns>The signing description attribute value, or <c>null</c> if absent.</returns>
        string getSigningDescriptionAttribute() {
            return CadesEncoding.FindAndDecodeSigningDescriptionAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the content type attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The content type attribute value, or <c>null</c> if absent.</returns>
        CmsContentType getContentTypeAttribute() {
            return CadesEncoding.FindAndDecodeContentTypeAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the message digest attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The message digest attribute value, or <c>null</c> if absent.</returns>
        byte[] getMessageDigestAttribute() {
            return CadesEncoding.FindAndDecodeMessageDigestAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the signing certificate attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The signing certificate attribute value, or <c>null</c> if absent.</returns>
        SigningCertificateAttribute getSigningCertificateAttribute() {
            return CadesEncoding.FindAndDecodeSigningCertificateAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the signing certificate digest, or <c>null</c> if the signing certificate attribute is absent.
        /// </summary>
        /// <returns>The signing certificate digest, or <c>null</c> if absent.</returns>
        DigestAlgorithmAndValue getSigningCertificateDigest() {
            // Null when the signing certificate attribute is absent, so callers must handle a null
            // digest.
            var attr = this.SigningCertificateAttribute;
            return (attr == null) ? null : attr.Digest;
        }

        /// <summary>
        /// Gets the signature policy attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The signature policy attribute value, or <c>null</c> if absent.</returns>
        CadesSignaturePolicyInfo getSignaturePolicyAttribute() {
            return CadesEncoding.FindAndDecodeSignaturePolicyIdentifierAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the signing time attribute value, or <c>null</c> if absent.
        /// </summary>
        /// <returns>The signing time attribute value, or <c>null</c> if absent.</returns>
        DateTimeOffset? getSigningTimeAttribute() {
            return CadesEncoding.FindAndDecodeSigningTimeAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the signature timestamps.
        /// </summary>
        /// <returns>List of CadesTimestamp.</returns>
        List<CadesTimestamp> getSignatureTimeStampAttribute() {
            // Timestamps live in the unsigned attributes because they are added after the
            // signature value exists.
            return CadesEncoding.FindAndDecodeSignatureTimeStampAttribute(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the signer attribute.
        /// </summary>
        /// <value>The signer attribute.</value>
        List<AttributeCertificate> getSignerAttributeAttribute() {
            // Signer attributes are read from the signed attributes, unlike the validation data
            // that follows, which is read from the unsigned attributes.
            return CadesEncoding.FindAndDecodeSignerAttributeAttribute(SignedAttributes);
        }

        /// <summary>
        /// Gets the certificate values.
        /// </summary>
        /// <value>The certificate values.</value>
        List<PKCertificate> getCertValuesAttribute() {
            return CadesEncoding.FindAndDecodeCertificateValuesAttribute(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the revocation values.
        /// </summary>
        /// <value>The revocation values.</value>
        RevocationValues getRevocationValuesAttribute() {
            return CadesEncoding.FindAndDecodeRevocationValuesAttribute(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the complete certificate references.
        /// </summary>
        /// <value>The complete certificate references.</value>
        List<CertificateReference> getCompleteCertificateRefsAttribute() {
            return CadesEncoding.FindAndDecodeCompleteCertificateReferencesAttribute(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the complete revocation references.
        /// </summary>
        /// <value>The complete revocation references.</value>
        CompleteRevocationReferences getCompleteRevocationRefsAttribute() {
            return CadesEncoding.FindAndDecodeCompleteRevocationReferences(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the CAdES-C timestamps.
        /// </summary>
        /// <value>The CAdES-C timestamps.</value>
        List<CadesTimestamp> getCadesCTimestampAttribute() {
            return CadesEncoding.FindAndDecodeCadesCTimestampAttribute(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the certificate CRL Refs CAdES-C timestamp.
        /// </summary>
        /// <value>The certificate CRL Refs CAdES-C timestamp.</value>
        List<CadesTimestamp> getCertCrlTimestampAttribute() {
            return CadesEncoding.FindAndDecodeCertCrlTimestamp(UnsignedAttributes);
        }

        /// <summary>
        /// Gets the archive timestamps.
        /// </summary>
        /// <value>The archive timestamps.</value>
        List<CadesTimestamp> getArchiveTsAttribute() {
            return CadesEncoding.FindAndDecodeArchiveTimestampAttribute(UnsignedAttributes);
        }
    }
}
