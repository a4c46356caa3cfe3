/*
 * Builds and parses the CMS attributes of CAdES signatures with BouncyCastle types, and assembles
 * the byte messages that CAdES timestamps cover. Every Encode*Attribute call goes through
 * EncodeSingleValueAttribute, so each attribute it produces holds exactly one value. For the same
 * reason the FindAndDecode* methods look up an attribute by type OID in a decoded list and read
 * only its first value. The timestamp message builders concatenate DER encodings of signature
 * fields and unsigned attributes in a fixed order, so any change to that order changes the hash
 * being timestamped. The Merge* methods add digest algorithms, certificates, CRLs and signer infos
 * to existing SignedData sets without repeating entries already there, and OldCert caches the
 * encoding of existing set entries for those comparisons.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;

using BCMath = Org.BouncyCastle.Math;

using BCAsn1 = Org.BouncyCastle.Asn1;
using BCEsf = Org.BouncyCastle.Asn1.Esf;
using BCCms = Org.BouncyCastle.Asn1.Cms;
using BCEss = Org.BouncyCastle.Asn1.Ess;
using BCOcsp = Org.BouncyCastle.Asn1.Ocsp;
using BCX500 = Org.BouncyCastle.Asn1.X500;
using BCX509 = Org.BouncyCastle.Asn1.X509;

using CadesTimestamp = Melsano.Pki.Cades.CadesTimestamp;
using CadesSignerInfo = Melsano.Pki.Cades.CadesSignerInfo;
using CadesSignature = Melsano.Pki.Cades.CadesSignature;
using CadesSignaturePolicyInfo = Melsano.Pki.Cades.CadesSignaturePolicyInfo;

namespace Melsano.Pki
{
    static partial class CadesEncoding
    {
      #region Common attributes

        #region Utils

        /// <summary>
        /// Wraps a single value in a DER SET under the attribute type given as a dotted OID string;
        /// the FindAndDecode methods depend on this shape when they read AttrValues[0].
        /// </summary>
        public static BCAsn1.Cms.Attribute EncodeSingleValueAttribute(string type, BCAsn1.Asn1Encodable value)
        {
            return new BCAsn1.Cms.Attribute(new BCAsn1.DerObjectIdentifier(type), new BCAsn1.DerSet(value));
        }

        /// <summary>
        /// The issuer name becomes the only entry of GeneralNames, and the serial number is
        /// converted to a BouncyCastle BigInteger; signing-certificate IDs and complete-certificate
        /// references both use this pair.
        /// </summary>
        public static BCX509.IssuerSerial EncodeIssuerSerial(PKCertificate cert)
        {
            var issuer = new BCX509.GeneralNames(new BCX509.GeneralName(cert.IssuerName.Asn1Object));
            var serialNumber = new BCAsn1.DerInteger(cert.SerialNumber.ToBCBigInteger());
            return new BCX509.IssuerSerial(issuer, serialNumber);
        }

        /// <summary>
        /// Hashes the data once, then picks the OtherHash form: for SHA-1 it is the bare hash with
        /// the algorithm implied, for any other algorithm it is OtherHashAlgAndValue, which carries
        /// the algorithm identifier. A reader therefore has to take a bare hash as SHA-1.
        /// </summary>
        public static BCEsf.OtherHash CalculateAndEncodeOtherHash(byte[] data, DigestAlgorithm digestAlgorithm)
        {
            var digest = digestAlgorithm.ComputeHash(data);
            if (digestAlgorithm == DigestAlgorithm.SHA1) {
                return new BCEsf.OtherHash(digest);
            }
            return new BCEsf.OtherHash(new BCEsf.OtherHashAlgAndValue(digestAlgorithm.GetAsn1(), digest));
        }

        #endregion


        #region content-type

        public static BCCms.Attribute EncodeContentTypeAttribute(CmsContentType contentType)
        {
            // The attribute value is just the content type's OID.
            return EncodeSingleValueAttribute(Oids.ContentTypeAttribute, new BCAsn1.DerObjectIdentifier(contentType.Oid));
        }

        public static CmsContentType DecodeContentTypeAttribute(BCAsn1.Asn1Encodable value)
        {
            // The value must be an OBJECT IDENTIFIER or GetInstance throws; the OID string is then
            // mapped back to a CmsContentType.
            return CmsContentType.GetInstanceByOid(BCAsn1.DerObjectIdentifier.GetInstance(value).Id);
        }

        public static CmsContentType FindAndDecodeContentTypeAttribute(List<BCCms.Attribute> attrs)
        {
            // Find returns the first matching attribute; null is returned when there is none, so
            // callers can tell "absent" apart from a decoded value.
            var attr = attrs.Find(a => a.AttrType.Id == Oids.ContentTypeAttribute);
            if(attr == null) {
                return null;
            }
            return DecodeContentTypeAttribute(attr.AttrValues[0]);
        }

        #endregion

        #region commitment-type-indication

        public static BCCms.Attribute EncodeCommitmentTypeAttribute(CommitmentType commitmentType)
        {
            // The null check runs before any ASN.1 is built, so a missing commitment type fails
            // with ArgumentNullException rather than later during encoding.
            if(commitmentType == null) {
                throw new ArgumentNullException("commitmentType");
            }
            return EncodeSingleValueAttribute(Oids.CommitmentTypeAttribute, commitmentType.GetAsn1());
        }

        public static CommitmentType DecodeCommitmentTypeAttribute(BCAsn1.Asn1Encodable value)
        {
            return CommitmentType.GetInstance(value);
        }

        public static CommitmentType FindAndDecodeCommitmentTypeAttribute(List<BCCms.Attribute> attrs)
        {
            var attr = attrs.Find(a => a.AttrType.Id == Oids.CommitmentTypeAttribute);
            if(attr == null) {
                return null;
            }
            return DecodeCommitmentTypeAttribute(attr.AttrValues[0]);
        }

        #endregion

        #region message-digest

        public static BCCms.Attribute EncodeMessageDigestAttribute(byte[] digest)
        {
            // The digest bytes are stored unchanged as an OCTET STRING; no hashing happens here.
            return EncodeSingleValueAttribute(Oids.MessageDigestAttribute, new BCAsn1.DerOctetString(digest));
        }

        public static byte[] DecodeMessageDigestAttribute(BCAsn1.Asn1Encodable value)
        {
            // Returns the raw octets, which callers compare against a digest they compute
            // themselves.
            return BCAsn1.Asn1OctetString.GetInstance(value).GetOctets();
        }

        public static byte[] FindAndDecodeMessageDigestAttribute(List<BCCms.Attribute> attrs)
        {
            var attr = attrs.Find(a => a.AttrType.Id == Oids.MessageDigestAttribute);
            if(attr == null) {
                return null;
            }
            return DecodeMessageDigestAttribute(attr.AttrValues[0]);
        }

        #endregion

        #region signing-certificate

        /// <summary>
        /// Each certificate is hashed over its full encoding and paired with its IssuerSerial, in
        /// input order. SHA-1 selects the v1 attribute with ESSCertID, which has no algorithm
        /// field. Any other algorithm selects v2 with ESSCertIDv2, which names the algorithm.
        /// </summary>
        public static BCCms.Attribute EncodeSigningCertificateAttribute(IEnumerable<PKCertificate> certificates, DigestAlgorithm digestAlgorithm)
        {
            // One flag decides both the element type built in the loop and the attribute OID
            // below, so the Cast at the v2 branch only ever sees EssCertIDv2 items.
            var useV1 = digestAlgorithm == DigestAlgorithm.SHA1;

            var essCerts = new List<BCAsn1.Asn1Encodable>();
            foreach(var cert in certificates) {

                var certHash = digestAlgorithm.ComputeHash(cert.EncodedValue);
                var issuerSerial = EncodeIssuerSerial(cert);

                if (useV1) {
                    essCerts.Add(new BCEss.EssCertID(certHash, issuerSerial));
                } else {
                    essCerts.Add(new BCEss.EssCertIDv2(new BCX509.AlgorithmIdentifier(new BCAsn1.DerObjectIdentifier(digestAlgorithm.Oid)), certHash, issuerSerial));
                }
            }

            string type;
            BCAsn1.Asn1Encodable value;
            if(useV1) {
                type = Oids.SigningCertificateAttribute;
                // The outer sequence is parsed by the SigningCertificate constructor as the whole
                // structure, and the inner sequence is its list of ESSCertIDs; no policies element
                // is added.
                value = new BCEss.SigningCertificate(
                    new BCAsn1.DerSequence(new BCAsn1.DerSequence(essCerts.ToArray())));
            } else {
                type = Oids.SigningCertificateV2Attribute;
                value = new BCEss.SigningCertificateV2(essCerts.Cast<BCEss.EssCertIDv2>().ToArray());
            }
            return EncodeSingleValueAttribute(type, value);
        }

        public static SigningCertificateAttribute DecodeSigningCertificateV1Attribute(BCAsn1.Asn1Encodable value)
        {
            return SigningCertificateAttribute.GetInstance(BCEss.SigningCertificate.GetInstance(value));
        }

        public static SigningCertificateAttribute DecodeSigningCertificateV2Attribute(BCAsn1.Asn1Encodable value)
        {
            return SigningCertificateAttribute.GetInstance(BCEss.SigningCertificateV2.GetInstance(value));
        }

        /// <summary>
        /// Looks up a v2 attribute first and returns it even when a v1 attribute is also present;
        /// returns null only when neither exists.
        /// </summary>
        public static SigningCertificateAttribute FindAndDecodeSigningCertificateAttribute(List<BCCms.Attribute> attrs)
        {
            // prefer V2
            var attrV2 = attrs.Find(a => a.AttrType.Id == Oids.SigningCertificateV2Attribute);
            if(attrV2 != null) {
                return DecodeSigningCertificateV2Attribute(attrV2.AttrValues[0]);
            }

            // fallback to V1
            var attrV1 = attrs.Find(a => a.AttrType.Id == Oids.SigningCertificateAttribute);
            if(attrV1 != null) {
                return DecodeSigningCertificateV1Attribute(attrV1.AttrValues[0]);
            }

            return null;
        }

        #endregion

        #region signer-attributes

        public static BCCms.Attribute EncodeSignerAttributeAttribute(List<AttributeCertificate> attrCerts)
        {
            // Each attribute certificate is wrapped in an explicit [1] tag; the decoder only
            // accepts elements with tag 1.
            var tagged = attrCerts
                .ConvertAll(ac => new BCAsn1.BerTaggedObject(true, 1, ac.GetAsn1Object()))
                .ToArray();
            return EncodeSingleValueAttribute(Oids.SignerAttributeAttribute, new BCAsn1.BerSequence(tagged));
        }

        public static AttributeCertificate DecodeSignerAttributeAttribute(BCAsn1.Asn1Encodable value)
        {
            // Re-encodes the tagged content and parses it through AttributeCertificate.Decode,
            // passing null as its second argument.
            return AttributeCertificate.Decode(value.GetEncoded(), null);
        }

        public static List<AttributeCertificate> FindAndDecodeSignerAttributeAttribute(List<BCCms.Attribute> attrs)
        {
            var attrCerts = new List<AttributeCertificate>();
            // Only the first signer-attributes attribute is read, and the result is an empty list
            // rather than null when it is absent.
            var attr = attrs.FirstOrDefault(a => a.AttrType.Id == Oids.SignerAttributeAttribute);
            if(attr != null) {
                // The foreach casts each element to a tagged object outside the try block, so an
                // untagged element throws out of the method. A tagged element whose content fails
                // to decode is only traced and dropped.
                foreach(BCAsn1.Asn1TaggedObject oacc in BCAsn1.Asn1Sequence.GetInstance(attr.AttrValues[0])) {
                    if(oacc.TagNo != 1) {
                        continue;
                    }
                    try {
                        attrCerts.Add(DecodeSignerAttributeAttribute(oacc.GetObject()));
                    } catch(Exception e) {
                        // ignore malformed data
                        Logger.Trace(e, "Error parsing signer attribute certificate");
                    }
                }
            }
            return attrCerts;
        }

        #endregion

        #region signature-policy-identifier

        /// <summary>
        /// Assembles an explicit SignaturePolicyId: the policy OID, the hash of the policy document
        /// and an optional URI qualifier. The hash always uses the algorithm-plus-value form, even
        /// for SHA-1, unlike CalculateAndEncodeOtherHash.
        /// </summary>
        public static BCCms.Attribute EncodeSignaturePolicyIdentifierAttribute(
                string oid,
                DigestAlgorithmAndValue digestAlgorithmAndValue,
                Uri policyUri = null)
        {
            var hashValue = new BCEsf.OtherHashAlgAndValue(
                new BCX509.AlgorithmIdentifier(new BCAsn1.DerObjectIdentifier(digestAlgorithmAndValue.Algorithm.Oid)),
                digestAlgorithmAndValue.Value);

            var qualifiers = new List<BCEsf.SigPolicyQualifierInfo>();
            if(policyUri != null) {
                // The URI is written as its AbsoluteUri string inside an IA5String under the
                // policy URI qualifier OID.
                qualifiers.Add(new BCEsf.SigPolicyQualifierInfo(
                    new BCAsn1.DerObjectIdentifier(Oids.SignaturePolicyUri),
                    new BCAsn1.DerIA5String(policyUri.AbsoluteUri)));
            }
            var sigPolicyId = new BCEsf.SignaturePolicyId(
                new BCAsn1.DerObjectIdentifier(oid),
                hashValue,
                qualifiers.Count > 0 ? qualifiers : null);

            var sigPolicyIdObj = new BCEsf.SignaturePolicyIdentifier(sigPolicyId);
            return EncodeSingleValueAttribute(Oids.SignaturePolicyIdentifierAttribute, sigPolicyIdObj);
        }

        /// <exception cref="InvalidCmsDataException"/>
        public static CadesSignaturePolicyInfo DecodeSignaturePolicyIdentifierAttribute(BCAsn1.Asn1Encodable value)
        {

            // note: signaturePolicyIdentifier is defined as SignaturePolicyIdentifier, but we've seen a real signature with id-aa-ets-sigPolicyId having value DerNull.
            // This does not appear to be wrong since id-aa-ets-sigPolicyId is also defined (in CAdES) as ESSSigPolicyId, which justs redefines SignaturePolicyIdentifier as choice OID, Implicit, ImplicitNull.
            // So let's support ImplicitNull thing too.
            if(value is BCAsn1.DerNull) {
                // The implicit case yields an info object with no OID or hash, so callers must
                // handle a policy that has no identifier.
                return CadesSignaturePolicyInfo.GetImplicitInstance();
            }

                // An explicit SignaturePolicyIdentifier encodes as the SignaturePolicyId itself,
                // so it is parsed directly. Any other shape makes GetInstance throw.
                var sigPolicyId = BCEsf.SignaturePolicyId.GetInstance(value);
                var oid = sigPolicyId.SigPolicyIdentifier.Id;
                // The hash algorithm is resolved from its OID; the hash value is returned as
                // stored and not checked against any policy document here.
                var hashAlgorithm = DigestAlgorithm.GetInstanceByOid(sigPolicyId.SigPolicyHash.HashAlgorithm.Algorithm.Id);
                var hashValue = sigPolicyId.SigPolicyHash.GetHashValue();

                Uri policyUri = null;
                // Qualifiers are optional; only the first qualifier with the policy URI OID is
                // used, and its value is cast to an IA5String. A value of another type, or a
                // string that Uri rejects, throws.
                BCEsf.SigPolicyQualifierInfo[] sigPolicyQualifiers = sigPolicyId.GetSigPolicyQualifiers();
                if(sigPolicyQualifiers != null) {
                    var qualifier = sigPolicyQualifiers
                        .ToList()
                        .Find(q => q.SigPolicyQualifierId.Id == Oids.SignaturePolicyUri);
                    if(qualifier != null) {
                        policyUri = new Uri(((BCAsn1.DerIA5String)qualifier.SigQualifier).GetString());
                    }
                }

                return new CadesSignaturePolicyInfo(
                    oid,
                    hashAlgorithm,
                    hashValue,
                    policyUri);
        }

        /// <exception cref="PkiException"/>
        public static CadesSignaturePolicyInfo FindAndDecodeSignaturePolicyIdentifierAttribute(List<BCCms.Attribute> authAttrs)
        {
            // Only the first signature-policy attribute is considered; null means the signature
            // names no policy.
            var attr = authAttrs.Find(a => a.AttrType.Id == Oids.SignaturePolicyIdentifierAttribute);
            if(attr == null) {
                return null;
            }
            return DecodeSignaturePolicyIdentifierAttribute(attr.AttrValues[0]);
        }

        #endregion

        #region signing-time

        public static BCCms.Attribute EncodeSigningTimeAttribute(DateTimeOffset signingTime)
        {
            // The time is converted to UTC before encoding, so the original offset is lost. For
            // example, 10:00+02:00 is stored as 08:00 UTC.
            return EncodeSingleValueAttribute(Oids.SigningTimeAttribute, new BCCms.Time(signingTime.UtcDateTime));
        }

        public static DateTimeOffset DecodeSigningTimeAttribute(BCAsn1.Asn1Encodable value)
        {
            // The value is parsed as a CMS Time, which may be either UTCTime or GeneralizedTime,
            // and then converted to a DateTimeOffset.
            return BCCms.Time.GetInstance(value).ToDateTimeOffset();
        }

        /// <summary>
        /// Returns a nullable value so that a missing signing-time attribute gives null rather than
        /// a default date.
        /// </summary>
        public static DateTimeOffset? FindAndDecodeSigningTimeAttribute(List<BCCms.Attribute> attrs)
        {
            var attr = attrs.Find(a => a.AttrType.Id == Oids.SigningTimeAttribute);
            if(attr == null) {
                return null;
            }
            return DecodeSigningTimeAttribute(attr.AttrValues[0]);
        }

        #endregion

        #region signing-description

        public static BCCms.Attribute EncodeSigningDescriptionAttribute(string signingDescription)
        {
            // The description is wrapped in a DirectoryString; decoding reads it back with
            // GetString, whatever string type was used.
            return EncodeSingleValueAttribute(Oids.Pkcs9SigningDescription, new BCX500.DirectoryString(signingDescription));
        }

        public static string DecodeSigningDescriptionAttribute(BCAsn1.Asn1Encodable value)
        {
            return BCX500.DirectoryString.GetInstance(value).GetString();
        }

        public static string FindAndDecodeSigningDescriptionAttribute(List<BCCms.Attribute> attrs)
        {
            var attr = attrs.Find(a => a.AttrType.Id == Oids.Pkcs9SigningDescription);
            if(attr == null) {
                return null;
            }
            return DecodeSigningDescriptionAttribute(attr.AttrValues[0]);
        }

        #endregion

      #endregion
      #region Attributes/V1/V2
        #region id-aa-signatureTimeStampToken

        public static BCCms.Attribute EncodeSignatureTimestampAttribute(CadesTimestamp ts)
        {
            // The attribute value is the timestamp token's encodable, stored as the single value
            // of the signature timestamp attribute.
            return EncodeSingleValueAttribute(Oids.SignatureTimestampAttribute, ts.Asn1Encodable);
        }

        /// <exception cref="InvalidCmsDataException"/>
        public static CadesTimestamp DecodeTimestampAttribute(BCCms.Attribute attr)
        {
            // The first value is DER re-encoded and opened as a signature, then cast to
            // CadesTimestamp. A parse failure throws from Open, and a non-timestamp result throws
            // from the cast.
            return (CadesTimestamp)CadesSignature.Open(attr.AttrValues[0].GetDerEncoded());
        }

        /// <exception cref="PkiException"/>
        public static List<CadesTimestamp> FindAndDecodeSignatureTimeStampAttribute(List<BCCms.Attribute> attrs)
        {
            return findAndDecodeTimestamp(attrs, Oids.SignatureTimestampAttribute);
        }


        /// <summary>
        /// Unlike the single-attribute lookups, this collects every attribute with the given OID,
        /// decoding each one. Values that fail to decode are logged and skipped, so the list may be
        /// shorter than the number of matching attributes, and it is empty rather than null when
        /// there is no match. The signature, cert-CRL, archive and CAdES-C timestamp lookups all
        /// share this method.
        /// </summary>
        static List<CadesTimestamp> findAndDecodeTimestamp(List<BCCms.Attribute> attrs, string oid)
        {
            var timestamps = new List<CadesTimestamp>();

            var atsAttrs = attrs.FindAll(a => a.AttrType.Id == oid);
            if (atsAttrs != null) {
                foreach (var atsAttr in atsAttrs) {
                    try {
                        timestamps.Add(DecodeTimestampAttribute(atsAttr));
                    } catch (Exception e) {
                        // ignore malformed value
                        Logger.Info(e, "Error parsing CAdES/CMS timestamp");
                        continue;
                    }
                }
            }

            return timestamps;
        }
        #endregion

        #region id-aa-ets-certCRLTimestamp

        public static BCCms.Attribute EncodeCertCrlTimestamp(CadesSignature tst)
        {
            // Stores the cert-CRL timestamp token as the attribute's only value.
            return EncodeSingleValueAttribute(Oids.CertCrlTimestamp, tst.Asn1Encodable);
        }

        /// <exception cref="Exception"/>
        public static byte[] EncodeCertCrlTimestampToMesssage(List<BCCms.Attribute> unsignedAttributes)
        {
            // Builds the bytes covered by the cert-CRL timestamp. Both the
            // complete-certificate-refs and the complete-revocation-refs attributes must exist, or
            // a plain Exception is thrown, and the first occurrence of each is used.
            var compCertsAttr = unsignedAttributes
                .FirstOrDefault(a => a.AttrType.Id == Oids.CompleteCerticateRefsAttribute);
            if(compCertsAttr == null) {
                throw new Exception("Missing mandatory unsigned attribute 'CompleteCertificateRefs' for CAdES-X Long types");
            }

            var compRevocAttr = unsignedAttributes
                .FirstOrDefault(a => a.AttrType.Id == Oids.CompleteRevocationRefsAttribute);
            if(compRevocAttr == null) {
                throw new Exception("Missing mandatory unsigned attribute 'CompleteRevocationRefs' for CAdES-X Long types");
            }

            // The certificate refs come first and the revocation refs second; each is written as
            // the DER encoding of its whole value SET, tag included, so swapping them or
            // re-encoding differently changes the hash.
            using(var msg = new MemoryStream()) {
                var encoded = compCertsAttr.AttrValues.GetDerEncoded();
                msg.Write(encoded, 0, encoded.Length);

                encoded = compRevocAttr.AttrValues.GetDerEncoded();
                msg.Write(encoded, 0, encoded.Length);

                return msg.ToArray();
            }
        }

        /// <exception cref="PkiException"/>
        public static List<CadesTimestamp> FindAndDecodeCertCrlTimestamp(List<BCCms.Attribute> attrs)
        {
            return findAndDecodeTimestamp(attrs, Oids.CertCrlTimestamp);
        }

        #endregion

        #region id-aa-ets-archiveTimestampV3

        /// <summary>
        /// Concatenates, in the order written below, the encodings of the SignedData content info,
        /// certificates and CRLs, then the signer info's version, signer ID, digest algorithm,
        /// signed attributes, signature algorithm, signature value and the unsigned attributes. The
        /// result is the archive timestamp's message, so creation and verification must pass the
        /// same cutoff and legacy flag. minGenTimeBatch drops archive timestamps that are not older
        /// than it, and legacyMode chooses how the unsigned attributes are written.
        /// </summary>
        public static byte[] EncodeArchiveTimestampMessage(
            CadesSignature signature,
            CadesSignerInfo signerInfo,
            DateTimeOffset? minGenTimeBatch = null,
            bool legacyMode = false
        ) {

            var signedData = signature.Asn1Encodable.GetSignedData();

            using(var msg = new MemoryStream()) {

                byte[] encoded = null;

                // encapContentInfo
                encoded = signedData.EncapContentInfo.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // eContent
                if(!signature.HasEncapsulatedContent) {
                    encoded = signature.GetEncapsulatedContent();
                    msg.Write(encoded, 0, encoded.Length);
                }

                // certificates
                if(signedData.Certificates != null) {
                    // The certificates are written as a [0] IMPLICIT set, the same tag they carry
                    // inside SignedData, and are DER encoded.
                    encoded = new BCAsn1.DerTaggedObject(false, 0, signedData.Certificates).GetDerEncoded();
                    msg.Write(encoded, 0, encoded.Length);
                }

                // crls
                if(signedData.Crls != null) {
                    // The CRLs use the [1] IMPLICIT tag, matching their field in SignedData; each
                    // block is skipped entirely when its set is null.
                    encoded = new BCAsn1.DerTaggedObject(false, 1, signedData.Crls).GetDerEncoded();
                    msg.Write(encoded, 0, encoded.Length);
                }

                // The signer fields below are written in SignerInfo field order; each uses the
                // object's own GetEncoded output.
                var encodableSignerInfo = signerInfo.Asn1Encodable;

                // signerInfo.version
                encoded = encodableSignerInfo.Version.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.sid
                encoded = encodableSignerInfo.SignerID.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.digestAlgorithm
                encoded = encodableSignerInfo.DigestAlgorithm.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.signedAttributes
                // Note: encoded with the [0] IMPLICIT tag
                encoded = new BCAsn1.DerTaggedObject(false, 0, encodableSignerInfo.AuthenticatedAttributes).GetDerEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.digestEncryptionAlgorithm
                encoded = encodableSignerInfo.DigestEncryptionAlgorithm.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.encryptedDigest
                encoded = encodableSignerInfo.EncryptedDigest.GetEncoded();
                msg.Write(encoded, 0, encoded.Length);

                // signerInfo.unsignedAttributes
                if(encodableSignerInfo.UnauthenticatedAttributes != null) {

                    if(legacyMode) {
                        encoded = encodeSortedSetUnsigedAttributesLegacy(signerInfo.UnsignedAttributes, minGenTimeBatch);
                    } else {
                        encoded = encodeSortedSetUnsigedAttributes(signerInfo.UnsignedAttributes, minGenTimeBatch);
                    }
                    msg.Write(encoded, 0, encoded.Length);
                }

                return msg.ToArray();
            }
        }

        /// <summary>
        /// With no cutoff, every unsigned attribute is kept. With a cutoff, an archive timestamp is
        /// dropped unless its generation time is strictly earlier, and all other attributes are
        /// kept. For example, with a cutoff of 12:00, archive timestamps made at 11:00 and 12:00
        /// leave only the 11:00 one.
        /// </summary>
        static byte[] encodeSortedSetUnsigedAttributes(
                List<BCCms.Attribute> attrs,
                DateTimeOffset? minGenTimeBatch) {

            var unsignedAttributes = new BCAsn1.Asn1EncodableVector();
            if(!minGenTimeBatch.HasValue) {
                foreach(var attr in attrs) {
                    unsignedAttributes.AddObject(attr);
                }
            } else {
                foreach(var attr in attrs) {
                    if(attr.AttrType.Id == Oids.ArchiveTimestamp) {
                        // Reading the generation time opens the archive timestamp token, so a
                        // malformed one throws out of the whole message build instead of being
                        // skipped.
                        var genTime = CadesTimestamp.Open(attr.AttrValues[0].GetEncoded()).GenTime;
                        if(!(genTime < minGenTimeBatch)) {
                            continue;
                        }
                    }
                    unsignedAttributes.AddObject(attr);
                }
            }
            // The kept attributes are wrapped as a [1] IMPLICIT DER SET; DerSet places its
            // elements in DER sort order, so the input list order does not affect the bytes.
            return new BCAsn1.DerTaggedObject(false, 1, new BCAsn1.DerSet(unsignedAttributes)).GetDerEncoded();
        }

        /// <summary>
        /// Applies the same cutoff filter, but writes each kept attribute's own encoding back to
        /// back in list order, with no SET wrapper, tag or sorting. The result therefore differs
        /// from the non-legacy form for the same input.
        /// </summary>
        static byte[] encodeSortedSetUnsigedAttributesLegacy(
                List<BCCms.Attribute> attrs,
                DateTimeOffset? minGenTimeBatch) {

            byte[] encoded = null;
            using(var out2 = new MemoryStream()) {
                foreach(var attr in attrs) {

                    if(!minGenTimeBatch.HasValue) {
                        encoded = attr.GetEncoded();
                        out2.Write(encoded, 0, encoded.Length);
                        continue;
                    }

                    if(attr.AttrType.Id == Oids.ArchiveTimestamp) {
                        var tst = CadesTimestamp.Open(attr.AttrValues[0].GetEncoded());
                        var genTime = tst.GenTime;
                        if(!(genTime < minGenTimeBatch)) {
                            continue;
                        }
                    }

                    encoded = attr.GetEncoded();
                    out2.Write(encoded, 0, encoded.Length);
                }

                return out2.ToArray();
            }
        }

        public static BCCms.Attribute EncodeArchiveTimestampAttribute(CadesSignature atst)
        {
            // Stores the archive timestamp token as the attribute's only value; the message it
            // covers comes from EncodeArchiveTimestampMessage.
            return EncodeSingleValueAttribute(Oids.ArchiveTimestamp, atst.Asn1Encodable);
        }

        /// <exception cref="PkiException"/>
        public static List<CadesTimestamp> FindAndDecodeArchiveTimestampAttribute(List<BCCms.Attribute> attrs)
        {
            return findAndDecodeTimestamp(attrs, Oids.ArchiveTimestamp);
        }

        #endregion


        #region id-aa-ets-certificateRefs

        /// <summary>
        /// Each certificate gets an OtherHash over its encoding (a bare hash for SHA-1). An
        /// IssuerSerial is added only when the certificate is a PKCertificate; otherwise null
        /// leaves that optional field out. The references are stored as a BER sequence in input
        /// order.
        /// </summary>
        public static BCCms.Attribute EncodeCompleteCertificateReferencesAttribute(IEnumerable<Certificate> certs, DigestAlgorithm digestAlgorithm)
        {
            var otherCertIDs = new BCAsn1.Asn1EncodableVector();
            foreach(var cert in certs) {

                BCX509.IssuerSerial issuerSerial = null;

                var certHash = CalculateAndEncodeOtherHash(cert.EncodedValue, digestAlgorithm);
                var pkCert = cert as PKCertificate;
                if(pkCert != null) {
                    issuerSerial = EncodeIssuerSerial(pkCert);
                }

                otherCertIDs.AddObject(new BCEsf.OtherCertID(certHash, issuerSerial));
            }

            return EncodeSingleValueAttribute(Oids.CompleteCerticateRefsAttribute, new BCAsn1.BerSequence(otherCertIDs));
        }

        /// <summary>
        /// Each sequence element must convert to a CertificateReference; the first failure throws,
        /// and no partial list is returned.
        /// </summary>
        public static List<CertificateReference> DecodeCompleteCertificateReferencesAttribute(BCAsn1.Asn1Object value)
        {
            var certReferences = new List<CertificateReference>();
            foreach(BCAsn1.Asn1Encodable element in BCAsn1.Asn1Sequence.GetInstance(value)) {
                certReferences.Add(CertificateReference.GetInstance(element));
            }
            return certReferences;
        }

        public static List<CertificateReference> FindAndDecodeCompleteCertificateReferencesAttribute(List<BCCms.Attribute> attrs)
        {
            var certReferences = new List<CertificateReference>();
            // Only the first attribute is read; the cast and the whole decode sit inside the try
            // block, so any failure yields an empty list rather than the references decoded before
            // the error.
            var attr = attrs.FirstOrDefault(a => a.AttrType.Id == Oids.CompleteCerticateRefsAttribute);
            if(attr != null) {
                try {
                    certReferences.AddRange(DecodeCompleteCertificateReferencesAttribute((BCAsn1.Asn1Object)attr.AttrValues[0]));
                } catch {
                }
            }
            return certReferences;
        }

        #endregion

        #region id-agetsRevocationRefs

        /// <summary>
        /// Produces one CrlOcspRef per UsedRevocationValues entry and skips entries with neither
        /// CRLs nor OCSP responses. Each CRL is identified by its hash, issuer, thisUpdate in UTC
        /// and an optional CRL number. Each OCSP response is identified by its responder ID,
        /// producedAt time and hash.
        /// </summary>
        public static BCCms.Attribute EncodeCompleteRevocationReferencesAttribute(IEnumerable<UsedRevocationValues> usedRevocationValues, DigestAlgorithm digestAlgorithm)
        {
            var crlOcspRefs = new BCAsn1.Asn1EncodableVector();
            foreach(var useValues in usedRevocationValues) {

                if(useValues.UsedCrls.Count == 0 && useValues.UsedOcsps.Count == 0) {
                    continue;
                }

                var crlValbiddIds = new List<BCEsf.CrlValidatedID>();
                foreach(var crl in useValues.UsedCrls) {
                    var crlHash = CalculateAndEncodeOtherHash(crl.EncodedValue, digestAlgorithm);
                    // A missing CRL number stays null through the conditional access, which leaves
                    // crlNumber out of the CrlIdentifier.
                    var crlIdentifier = new BCEsf.CrlIdentifier(crl.IssuerName.Asn1Object, crl.ThisUpdate.UtcDateTime, crl.CrlNumber?.ToBCBigInteger());
                    crlValbiddIds.Add(new BCEsf.CrlValidatedID(crlHash, crlIdentifier));
                }

                var ocspResponsesIDs = new List<BCEsf.OcspResponsesID>();
                foreach(var ocsp in useValues.UsedOcsps) {
                    // The basic response is parsed only to read its ResponderID; the hash is
                    // computed over the bytes from GetEncodedValue.
                    var basicOCSPResponse = BCOcsp.BasicOcspResponse.GetInstance(ocsp.GetAsn1Encodable());
                    var ocspHash = CalculateAndEncodeOtherHash(ocsp.GetEncodedValue(), digestAlgorithm);
                    var ocspIdentifier = new BCEsf.OcspIdentifier(basicOCSPResponse.TbsResponseData.ResponderID, ocsp.BasicResponse.ProducedAt);
                    ocspResponsesIDs.Add(new BCEsf.OcspResponsesID(ocspIdentifier, ocspHash));
                }

                var crlListId = crlValbiddIds.ListAny()
                    ? new BCEsf.CrlListID(crlValbiddIds)
                    : null;
                var ocspListId = ocspResponsesIDs.ListAny()
                    ? new BCEsf.OcspListID(ocspResponsesIDs)
                    : null;

                // No other revocation reference is written; an empty ID list is passed as null so
                // that the optional field is omitted.
                var crlOcspRef = new BCEsf.CrlOcspRef(crlListId, ocspListId, otherRev: null);
                crlOcspRefs.AddObject(crlOcspRef);
            }
            // The references are stored as a BER sequence in the order of the input entries.
            return EncodeSingleValueAttribute(Oids.CompleteRevocationRefsAttribute, new BCAsn1.BerSequence(crlOcspRefs));
        }

        public static CompleteRevocationReferences DecodeCompleteRevocationReferences(BCAsn1.Asn1Object value)
        {
            return CompleteRevocationReferences.GetInstance(value);
        }

        public static CompleteRevocationReferences FindAndDecodeCompleteRevocationReferences(List<BCCms.Attribute> attrs)
        {
            // Starts from an empty object, so a missing attribute or a failed decode both return
            // an empty result rather than null, and the exception is discarded.
            var completeRevRefs = new CompleteRevocationReferences();
            var attr = attrs.FirstOrDefault(a => a.AttrType.Id == Oids.CompleteRevocationRefsAttribute);
            if(attr != null) {
                try {
                    completeRevRefs = DecodeCompleteRevocationReferences((BCAsn1.Asn1Object)attr.AttrValues[0]);
                } catch {
                }
            }
            return completeRevRefs;
        }

        #endregion


        #region id-aa-ets-escTimeStamp

        /// <exception cref="Exception"/>
        public static byte[] EncodeCadesCTimestampMessage(byte[] signature, List<BCCms.Attribute> unsignedAttributes)
        {
            var sigAndRefsTimestamps = unsignedAttributes.FindAll(a => a.AttrType.Id == Oids.SignatureTimestampAttribute);
            if(sigAndRefsTimestamps.Count == 0) {
                throw new Exception("Missing mandatory unsigned attribute 'SignatureTimestamp' for CAdES-C");
            }

            // Adobe rejects an AdES-C timestamp if it has multiple timestamps with wrong message imprint
            if (sigAndRefsTimestamps.Count > 1)
            {
                throw new Exception("More than one timestamp found in the AdES-C. Adobe rejects a AdES-C timestamp with multiple timestamps with wrong message imprint");
            }

            var sigAndRefsTimestamp = sigAndRefsTimestamps.First();

            var compCertsAttr = unsignedAttributes.Find(a => a.AttrType.Id == Oids.CompleteCerticateRefsAttribute);
            if(compCertsAttr == null) {
                throw new Exception("Missing mandatory unsigned attribute 'CompleteCertificateRefs' for CAdES-C");
            }

            var compRevocAttr = unsignedAttributes.Find(a => a.AttrType.Id == Oids.CompleteRevocationRefsAttribute);
            if(compRevocAttr == null) {
                throw new Exception("Missing mandatory unsigned attribute 'CompleteRevocationRefs' for CAdES-C");
            }

            using(var msg = new MemoryStream()) {

                // add the signature occurences
                msg.Write(signature, 0, signature.Length);

                // This array fixes the order of the three attributes in the message; reordering it
                // changes the imprint.
                var attrs = new BCCms.Attribute[]{
                    sigAndRefsTimestamp,
                    compCertsAttr,
                    compRevocAttr
                };
                foreach(var attr in attrs) {
                    var attrEncodedType = attr.AttrType.GetDerEncoded();
                    var attrEncodedValue = attr.AttrValues.GetDerEncoded();
                    msg.Write(attrEncodedType, 0, attrEncodedType.Length);
                    msg.Write(attrEncodedValue, 0, attrEncodedValue.Length);
                }

                return msg.ToArray();
            }
        }

        public static BCCms.Attribute EncodeCadesCTimestampAttribute(CadesSignature tst)
        {
            return EncodeSingleValueAttribute(Oids.CadesCTimestampAttribute, tst.Asn1Encodable);
        }

        /// <exception cref="PkiException"/>
        public static List<CadesTimestamp> FindAndDecodeCadesCTimestampAttribute(List<BCCms.Attribute> attrs)
        {
            return findAndDecodeTimestamp(attrs, Oids.CadesCTimestampAttribute);
        }

        #endregion

        #region id-aa-ets-certValues

        /// <summary>
        /// Each certificate's ASN.1 object is added in input order, with no duplicate check, to a
        /// BER sequence.
        /// </summary>
        public static BCCms.Attribute EncodeCertificateValuesAttribute(IEnumerable<Certificate> certs)
        {
            var vec = new BCAsn1.Asn1EncodableVector();
            foreach(var cert in certs) {
                vec.Add(new BCAsn1.Asn1Encodable[]{ cert.GetAsn1Object() });
            }

            return EncodeSingleValueAttribute(Oids.CertificateValuesAttribute, new BCAsn1.BerSequence(vec));
        }

        public static List<PKCertificate> DecodeCertificateValuesAttribute(BCAsn1.Asn1Object value)
        {
            // A value that is not a sequence throws here, but elements that fail to parse as
            // certificates are silently left out of the list.
            var certValues = BCAsn1.Asn1Sequence.GetInstance(value);
            var certs = new List<PKCertificate>();
            foreach(var obj in certValues) {
                try {
                    certs.Add(PKCertificate.Decode(((BCAsn1.Asn1Encodable)obj).GetDerEncoded()));
                } catch {
                }
            }
            return certs;
        }

        public static List<PKCertificate> FindAndDecodeCertificateValuesAttribute(List<BCCms.Attribute> attrs)
        {
            var certs = new List<PKCertificate>();
            // Only the first certificate-values attribute is read; an empty list is returned when
            // it is absent.
            var attr = attrs.FirstOrDefault(a => a.AttrType.Id == Oids.CertificateValuesAttribute);
            if(attr != null) {
                certs.AddRange(DecodeCertificateValuesAttribute((BCAsn1.Asn1Object)attr.AttrValues[0]));
            }
            return certs;
        }

        #endregion


        #region id-aa-ets-revocationValues

        /// <summary>
        /// Flattens the CRLs and OCSP responses of all entries into a single RevocationValues
        /// without removing duplicates. An empty group becomes null so that its field is omitted,
        /// and the third field is always left out.
        /// </summary>
        public static BCCms.Attribute EncodeRevocationValuesAttribute(IEnumerable<UsedRevocationValues> usedRevocationValues)
        {
            var usedCrls = usedRevocationValues
                .SelectMany(rv => rv.UsedCrls)
                .ToList();
            var usedOcsps = usedRevocationValues
                .SelectMany(rv => rv.UsedOcsps)
                .ToList();

            var revValues = new Melsano.Pki.Asn1.RevocationValuesCades221(
                usedCrls.ListAny() ? usedCrls.ConvertAll(c => c.GetAsn1Object()) : null,
                usedOcsps.ListAny() ? usedOcsps.ConvertAll(o => o.GetAsn1Encodable()) : null,
                null);
            return EncodeSingleValueAttribute(Oids.RevocationValuesAttribute, revValues);
        }

        public static RevocationValues DecodeRevocationValuesAttribute(BCAsn1.Asn1Object value)
        {
            // Re-encodes the value as DER and parses it through RevocationValues.GetInstance from
            // bytes.
            return RevocationValues.GetInstance(value.GetDerEncoded());
        }

        public static RevocationValues FindAndDecodeRevocationValuesAttribute(List<BCCms.Attribute> attrs)
        {
            // Returns an empty RevocationValues when the attribute is absent; unlike the
            // revocation-refs lookup, decoding errors are not caught here and reach the caller.
            var revValues = new RevocationValues();
            var attr = attrs.FirstOrDefault(a => a.AttrType.Id == Oids.RevocationValuesAttribute);
            if(attr != null) {
                revValues = DecodeRevocationValuesAttribute((BCAsn1.Asn1Object)attr.AttrValues[0]);
            }
            return revValues;
        }

        #endregion

      #endregion
      #region SignedData

        #region digestAlgorithms

        /// <summary>
        /// Copies every existing element unchanged and notes those that parse as known digest
        /// algorithms. The extra algorithm is appended only when it is not among them, and a null
        /// set counts as empty. An entry that fails to parse is kept but not counted, so the extra
        /// algorithm is appended even if that entry stood for it.
        /// </summary>
        public static BCAsn1.Asn1Set MergeDigestAlgorithmsSet(BCAsn1.Asn1Set set, DigestAlgorithm extra)
        {
            var outSet = new BCAsn1.Asn1EncodableVector();
            var digestAlgorithms = new List<DigestAlgorithm>();
            if(set == null) {
                set = new BCAsn1.BerSet();
            }
            foreach(var obj in set) {
                try {
                    digestAlgorithms.Add(DigestAlgorithm.GetInstanceFromAsn1Object(
                        BCX509.AlgorithmIdentifier.GetInstance(obj)));
                } catch {
                }

                outSet.AddObject(obj);
            }

            if(!digestAlgorithms.Contains(extra)) {
                outSet.AddObject(extra.GetAsn1());
            }

            return new BCAsn1.BerSet(outSet);
        }

        #endregion

        #region certificates

        /// <summary>
        /// Keeps the existing certificates in their order and appends each new certificate that is
        /// not already there. A match needs equal signature values and then equal full encodings,
        /// so a certificate with the same signature but different bytes is still appended. New
        /// certificates are compared only against the existing entries, not against one another.
        /// </summary>
        public static BCAsn1.Asn1Set MergeCertificatesSet(BCAsn1.Asn1Set set, IEnumerable<Certificate> cs)
        {
            var outSet = new BCAsn1.Asn1EncodableVector();
            var oldCertificates = new List<OldCert>();
            if(set == null) {
                set = new BCAsn1.BerSet();
            }
            foreach(var obj in set) {
                outSet.AddObject(obj);
                oldCertificates.Add(new OldCert(obj));
            }

            foreach(var newCert in cs) {
                bool found = false;
                foreach(var oldCert in oldCertificates) {

                    // first check if it doesn't look like a certificate at all
                    // if it doesn't look, continue to the next one
                    if(!looksLikeSameCertificate(oldCert.Object, newCert)) {
                        continue;
                    }

                    // ok, it looks like the same certificate, let's test if it's really the same
                    if(oldCert.AsBytes.ByteArraySequenceEqual(newCert.EncodedValue)) {
                        found = true;
                        break;
                    }
                }
                if(!found) {
                    outSet.AddObject(newCert.GetAsn1Object());
                }
            }

            return new BCAsn1.BerSet(outSet);
        }

        #endregion

        #region crls

        /// <summary>
        /// Uses the same two-step match as MergeCertificatesSet, comparing signature values first
        /// and full encodings second, and appends unmatched CRLs after the existing entries.
        /// </summary>
        public static BCAsn1.Asn1Set MergeCrlsSet(BCAsn1.Asn1Set set, IEnumerable<Crl> newCrls)
        {
            var outSet = new BCAsn1.Asn1EncodableVector();
            var oldCrls = new List<OldCert>();
            if(set == null) {
                set = new BCAsn1.BerSet();
            }
            foreach(var obj in set) {
                outSet.AddObject(obj);
                oldCrls.Add(new OldCert(obj));
            }

            foreach(var newCrl in newCrls) {
                bool found = false;
                foreach(var oldCrl in oldCrls) {

                    // first check if it doesn't look like the same CRL at all
                    // if it doesn't look, continue to the next one
                    if(!looksLikeSameCrl(oldCrl.Object, newCrl)) {
                        continue;
                    }

                    // ok, it looks like the same CRL, let's test if it's really the same
                    if(oldCrl.AsBytes.ByteArraySequenceEqual(newCrl.EncodedValue)) {
                        found = true;
                        break;
                    }
                }
                if(!found) {
                    outSet.AddObject(newCrl.GetAsn1Object());
                }
            }

            return new BCAsn1.BerSet(outSet);
        }

        /// <summary>
        /// Any entry that is not a sequence or does not parse as a CertificateList counts as a
        /// different CRL; exceptions are swallowed and false is returned.
        /// </summary>
        static bool looksLikeSameCrl(BCAsn1.Asn1Encodable candidate, Crl wantedCrl)
        {
            try {
                var certificateList = candidate as BCAsn1.Asn1Sequence;
                if (certificateList == null)
                {
                    return false;
                }

                return BCX509.CertificateList.GetInstance(certificateList).Signature.GetBytes().ByteArraySequenceEqual(wantedCrl.SignatureValue);
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Compares the certificate's signature bits with the wanted certificate's signature value;
        /// a non-sequence or unparseable entry gives false.
        /// </summary>
        static bool looksLikeSameCertificate(BCAsn1.Asn1Encodable candidate, Certificate wantedCert)
        {
            try
            {
                var obj = candidate as BCAsn1.Asn1Sequence;
                if (obj == null)
                {
                    return false;
                }

                return BCX509.X509CertificateStructure.GetInstance(obj)
                    .Signature.GetBytes()
                    .ByteArraySequenceEqual(wantedCert.SignatureValue);
            }
            catch
            {
            }
            return false;
        }
        #endregion

        #region signerInfos

        /// <summary>
        /// Each existing element is parsed as a SignerInfo; if one has the same signature value as
        /// the new signer info, the original set object is returned as is. Otherwise the new signer
        /// info is appended after the copied elements. A null set gives a new set holding only the
        /// new signer info, and an element that does not parse throws.
        /// </summary>
        public static BCAsn1.Asn1Set MergeSignerInfoSet(BCAsn1.Asn1Set set, BCCms.SignerInfo signerInfo)
        {
            var outSet = new BCAsn1.Asn1EncodableVector();
            if(set == null) {
                set = new BCAsn1.BerSet();
            }
            foreach(var obj in set) {
                var outerSignerInfo = BCCms.SignerInfo.GetInstance(obj);

                var outerDigest = outerSignerInfo.EncryptedDigest.GetOctets();
                var innerDigest = signerInfo.EncryptedDigest.GetOctets();
                if(outerDigest.ByteArraySequenceEqual(innerDigest)) {
                    return set;
                }

                outSet.AddObject(obj);
            }

            outSet.AddObject(signerInfo);

            return new BCAsn1.BerSet(outSet);
        }

        #endregion


        /// <summary>
        /// A null set gives an empty list; elements that fail to decode as certificates are skipped
        /// without notice.
        /// </summary>
        public static List<PKCertificate> DecodeCertificatesSet(BCAsn1.Asn1Set certs)
        {
            var allCerts = new List<PKCertificate>();
            if(certs != null) {
                foreach(BCAsn1.Asn1Object element in certs) {
                    try {
                        allCerts.Add(PKCertificate.Decode(element.GetEncoded()));
                    } catch {
                    }
                }
            }
            return allCerts;
        }

        /// <summary>
        /// Same pattern for CRLs: a null set gives an empty list, and undecodable entries are
        /// dropped silently.
        /// </summary>
        public static List<Crl> DecodeCrlsSet(BCAsn1.Asn1Set crls)
        {
            var allCrls = new List<Crl>();

            if (crls != null)
            {
                foreach (BCAsn1.Asn1Object element in crls)
                {
                    try
                    {
                        allCrls.Add(Crl.GetInstance(element));
                    }
                    catch
                    {
                    }
                }
            }

            return allCrls;
        }

        /// <summary>
        /// Unlike the certificate and CRL decoders, there is no try block here: a malformed
        /// attribute throws and no partial list is returned. A null set gives an empty list.
        /// </summary>
        public static List<BCCms.Attribute> DecodeAttributeSet(BCAsn1.Asn1Set attrs)
        {
            var allAttrs = new List<BCCms.Attribute>();

            if (attrs != null)
            {
                foreach (var obj in attrs)
                {
                    allAttrs.Add(BCCms.Attribute.GetInstance(obj));
                }
            }

            return allAttrs;
        }

        public static BCAsn1.Asn1Set EncodeCrlSet(IEnumerable<Crl> crls)
        {
            return commonEncodeSet(crls, (crl) => crl.GetAsn1Object());
        }

        public static BCAsn1.Asn1Set EncodeCertificateSet(IEnumerable<Certificate> certs)
        {
            return commonEncodeSet(certs, (cert) => cert.GetAsn1Object());
        }

        /// <summary>
        /// Encodes the elements in enumeration order into a BER set; an empty input yields an empty
        /// set, never null.
        /// </summary>
        static BCAsn1.Asn1Set commonEncodeSet<T>(IEnumerable<T> objects, Func<T, BCAsn1.Asn1Encodable> encoder)
        {
            var v = new BCAsn1.Asn1EncodableVector();
            foreach (var element in objects)
            {
                v.Add(encoder(element));
            }
            return new BCAsn1.BerSet(v);
        }
      #endregion

        private partial class OldCert
        {
            /// <summary>
            /// The set element exactly as found, which is compared cheaply before any full encoding
            /// is done.
            /// </summary>
            readonly BCAsn1.Asn1Encodable _object;

            /// <summary>
            /// Filled on the first read of AsBytes and reused for later comparisons.
            /// </summary>
            LazyLoadedValue<byte[]> _asBytes;

            public OldCert(BCAsn1.Asn1Encodable obj)
            {
                _object = obj;
            }

            public BCAsn1.Asn1Encodable Object
            {
                get
                {
                    return _object;
                }
            }

            /// <summary>
            /// Computes the element's DER encoding only on first access, so merges with many new
            /// entries do not re-encode the same existing entry.
            /// </summary>
            public byte[] AsBytes
            {
                get
                {
                    if (!_asBytes.IsLoaded)
                    {
                        _asBytes.Value = getAsBytes();
                    }
                    return _asBytes.Value;
                }
            }

            byte[] getAsBytes()
            {
                return this.Object.GetDerEncoded();
            }
        }
    }
}
