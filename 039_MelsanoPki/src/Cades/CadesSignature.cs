/*
 * Reads a CMS signed-data structure from bytes, a file or a stream, decodes every SignerInfo into
 * a CadesSignerInfo with its signing certificate resolved, and validates signers against a policy.
 * Opening goes through OpenInternal, which returns a CadesTimestamp instead when the encapsulated
 * content is a TSTInfo. The constructor builds an in-memory certificate store from the embedded
 * certificates, and decoding each signer adds that signer's certificate-values attribute to the
 * same store before resolving its certificate and chain. Validation runs content-type and digest,
 * signing-certificate, signature-value and attribute checks, then the timestamp layers, which
 * choose the date at which the signing certificate is validated. Detached content has to be
 * supplied through SetExternalData or SetExternalDataDigest before the digest check can run.
 */
namespace Melsano.Pki.Cades
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Numerics;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using Org.BouncyCastle.Asn1.X509;
    using Stores;
    using Util;
    using Util.Licensing;
    using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

    #endregion

    /// <summary>
    /// Implements ICertificateStore by forwarding to its private store, so an instance can be
    /// handed to validation as the CertificateStore that resolves certificates carried inside this
    /// signature.
    /// </summary>
    public class CadesSignature
        : ICertificateStore
    {
        /// <summary>
        /// DER encoding of the whole content info, captured once in the constructor and handed out
        /// unchanged by EncodedValue.
        /// </summary>
        private byte[] encoded;
        private List<CadesSignerInfo> signers;
        private LazyLoadedContentInfo contentInfo;
        /// <summary>
        /// Crls reads through this holder, passing getCrls as the function that builds the list.
        /// </summary>
        private LazyLoadedValue lazyLoadedValue;
        private IEnumerable<PKCertificate> certificates;
        /// <summary>
        /// Declared private protected so that subclasses in this assembly, such as the
        /// CadesTimestamp created by OpenInternal, can read the decoded signed data directly.
        /// </summary>
        private protected LazyLoadedSignedData signedData;
        /// <summary>
        /// Starts with the SignedData certificates and grows while signers are decoded, because
        /// decodeSignerInfo adds each signer's certificate-values attribute. A signer decoded later
        /// can therefore resolve certificates that only an earlier signer carried.
        /// </summary>
        private MemoryCertificateStore store;
        /// <summary>
        /// One entry per signer, in signer order, with duplicates kept. For two signers that both
        /// use the same algorithm, the list holds that algorithm twice.
        /// </summary>
        private List<DigestAlgorithm> digestAlgorithms;
        /// <summary>
        /// Cache of content digests keyed by algorithm. SetExternalDataDigest fills it, and so does
        /// canCheckMessageDigest when it hashes the content, so signers that share an algorithm
        /// hash the content only once. The first value stored for an algorithm is the one that
        /// stays.
        /// </summary>
        private Dictionary<DigestAlgorithm, byte[]> messageDigests;
        /// <summary>
        /// Set only through OpenInternal. The public Open overloads always leave it false. It
        /// changes PKCS#7 basic handling in setPkcs7Basic, canCheckMessageDigest and getDataSigned.
        /// </summary>
        private readonly bool isAttached;
        /// <summary>
        /// Always seekable when set through SetExternalData, so it can be rewound before each read.
        /// This class never disposes it.
        /// </summary>
        private Stream externalData;

        /// <summary>
        /// The order of these steps matters. signedData and isAttached must be set before the
        /// signer loop, because setPkcs7Basic reads them. The store must also exist before the
        /// loop, because decodeSignerInfo both adds to it and looks up certificates in it.
        /// </summary>
        internal CadesSignature(LazyLoadedContentInfo contentInfo, bool isAttached = false)
        {
            // Encoding the content info happens first, so a structure that cannot be encoded fails
            // before any signer is decoded, and OpenInternal wraps that failure.
            encoded = contentInfo.GetDerEncoded();

            Asn1Encodable = contentInfo;
            this.isAttached = isAttached;

            var currentSignedData = contentInfo.GetSignedData();
            signedData = currentSignedData;
            // Only the SignedData certificates set is exposed through Certificates. Certificates
            // added to the store later from certificate-values attributes do not appear here.
            Certificates = CadesEncoding.DecodeCertificatesSet(currentSignedData.Certificates);
            store = new MemoryCertificateStore(Certificates);

            Signers = new List<CadesSignerInfo>();
            // Signers keep the order of the SignerInfos set. An exception while decoding any
            // signer aborts construction entirely.
            foreach (Asn1Object signerInfoObj in currentSignedData.SignerInfos)
            {
                Signers.Add(decodeSignerInfo(signerInfoObj));
            }

            // Built after the loop, so it has exactly one entry per decoded signer.
            digestAlgorithms = Signers.ConvertAll(x => x.DigestAlgorithm);
            messageDigests = new Dictionary<DigestAlgorithm, byte[]>();
        }

        /// <summary>
        /// Returns the internal array itself rather than a copy, so changing its bytes changes what
        /// later callers see.
        /// </summary>
        public byte[] EncodedValue
        {
            get { return encoded; }
        }


        /// <summary>
        /// The bytes are wrapped in a seekable MemoryStream, which is disposed when Open returns.
        /// Construction reads what it needs from it during the call.
        /// </summary>
        public static CadesSignature Open(byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                return Open(stream);
            }
        }

        /// <summary>
        /// The file is opened for reading only and closed again before this method returns.
        /// </summary>
        public static CadesSignature Open(string path)
        {
            using (var file = File.OpenRead(path))
            {
                return Open(file);
            }
        }

        /// <summary>
        /// Public entry point that always treats the signature as not attached, because isAttached
        /// keeps its default of false.
        /// </summary>
        public static CadesSignature Open(Stream stream)
        {
            return OpenInternal(stream);
        }

        internal static CadesSignature OpenInternal(byte[] content, bool isAttached = false)
        {
            using (var stream = new MemoryStream(content))
            {
                return OpenInternal(stream, isAttached);
            }
        }

        /// <summary>
        /// The license check sits outside the try block, so its exceptions reach the caller as they
        /// are. Every parsing or decoding failure after it surfaces as
        /// InvalidCadesSignatureException instead.
        /// </summary>
        internal static CadesSignature OpenInternal(Stream stream, bool isAttached = false)
        {
            LicenseManager.Check(Features.Cades);

            // A non-seekable stream is read to its end into memory first. The caller's stream is
            // not disposed here in either case.
            if (!stream.CanSeek)
            {
                stream = new MemoryStream(InternalUtil.ReadStreamToEnd(stream));
            }

            try
            {
                var contentInfo = new LazyLoadedContentInfo(stream);
                // A signed-data structure whose encapsulated content type is TSTInfo becomes a
                // CadesTimestamp. Every other content type yields a plain CadesSignature.
                if (contentInfo.GetSignedData().EncapsulatedContentInfo.ContentType == CmsContentType.TstInfo)
                {
                    return new CadesTimestamp(contentInfo, isAttached);
                }

                return new CadesSignature(contentInfo, isAttached);
            }
            catch (Exception ex)
            {
                throw new InvalidCadesSignatureException(Culture.GetString(CultureKeys.FailedToDecodeSignatureFile), ex);
            }
        }

        /// <summary>
        /// The list object itself is returned, so callers can change it. ValidateSignature only
        /// accepts a signer that is contained in this list.
        /// </summary>
        public List<CadesSignerInfo> Signers
        {
            get { return signers; }
            private set { signers = value; }
        }

        /// <summary>
        /// Taken from the SignedData itself. validateContentTypeAndMessageDigest compares this
        /// against each signer's signed content-type attribute.
        /// </summary>
        public CmsContentType EncapsulatedContentType
        {
            get
            {
                return signedData.EncapsulatedContentInfo.ContentType;
            }
        }

        /// <summary>
        /// False for a detached signature. The content must then come from external data for
        /// hashing or for GetEncapsulatedContent to work.
        /// </summary>
        public bool HasEncapsulatedContent
        {
            get
            {
                return signedData.EncapsulatedContentInfo.Content != null;
            }
        }

        internal LazyLoadedContentInfo Asn1Encodable
        {
            get { return contentInfo; }
            private set { contentInfo = value; }
        }

        public IEnumerable<PKCertificate> Certificates
        {
            get { return certificates; }
            private set { certificates = value; }
        }


        /// <summary>
        /// Builds a CadesSignerInfo in fixed steps: algorithms, raw and decoded attributes, the
        /// PKCS#7 basic flag, certificate-values merged into the store, the signing-certificate
        /// lookup and chain, and finally the signature octets.
        /// </summary>
        private CadesSignerInfo decodeSignerInfo(Asn1Object signerInfoObj)
        {
            var signerInfo_ = SignerInfo.GetInstance(signerInfoObj);
            var signerInfo = new CadesSignerInfo(signerInfo_);

            // There is no fallback for the digest algorithm. An unrecognised OID throws, and
            // OpenInternal wraps the exception.
            signerInfo.DigestAlgorithm = DigestAlgorithm.GetInstanceByOid(signerInfo_.DigestAlgorithm.Algorithm.Id);
            // The signature OID is first tried as a combined signature algorithm. If that lookup
            // throws, the OID is read as a bare public-key algorithm and paired with the signer's
            // digest algorithm. For example, a key-only OID together with the SignerInfo's digest
            // algorithm yields the matching combined signature algorithm.
            try
            {
                signerInfo.SignatureAlgorithm = SignatureAlgorithm.GetInstanceByOid(signerInfo_.DigestEncryptionAlgorithm.Algorithm.Id);
            }
            catch
            {
                // try to get the signature algorithm by specifying the digest algorithm
                var pkAlgorithm = PKAlgorithm.GetInstanceByOID(signerInfo_.DigestEncryptionAlgorithm.Algorithm.Id);
                if (pkAlgorithm == null)
                {
                    // When no public-key algorithm is found either, this rethrows the original
                    // exception from the signature-algorithm lookup.
                    throw;
                }
                // The digest algorithm has to be set before this line, because the fallback
                // combines it with the key algorithm.
                signerInfo.SignatureAlgorithm = pkAlgorithm.GetSignatureAlgorithm(signerInfo.DigestAlgorithm);
            }

            // Keeps the signed attributes as their own encoded bytes. getDataSigned hands these
            // exact bytes to signature verification. A null value means the signer has no signed
            // attributes, which is what setPkcs7Basic uses to recognise PKCS#7 basic signers.
            signerInfo.SignedAttributesEncoded = signerInfo_.AuthenticatedAttributes != null ? signerInfo_.AuthenticatedAttributes.GetEncoded() : null;
            signerInfo.SignedAttributes.AddRange(CadesEncoding.DecodeAttributeSet(signerInfo_.AuthenticatedAttributes));
            signerInfo.UnsignedAttributes.AddRange(CadesEncoding.DecodeAttributeSet(signerInfo_.UnauthenticatedAttributes));

            // Must run after SignedAttributesEncoded is assigned, because its first branch tests
            // that property. It must also run before the signing-certificate lookup that follows.
            setPkcs7Basic(signerInfo);

            /* find any certificate values stored in the signature */
            store.AddRange(CadesEncoding.FindAndDecodeCertificateValuesAttribute(signerInfo.UnsignedAttributes));

            /* find the signing certificate */

            if (signerInfo_.SignerID.IsTagged)
            {
                // A tagged SignerIdentifier carries a subject key identifier. The signature's own
                // store is searched first, and the core store is used only when that returns null.
                var subjectKeyIdentifier = SubjectKeyIdentifier.GetInstance(signerInfo_.SignerID.ID).GetKeyIdentifier();
                signerInfo.SigningCertificate = store.GetCertificate(subjectKeyIdentifier) ??
                    CoreCertificateStore.Instance.GetCertificate(subjectKeyIdentifier);
            }
            else
            {
                // An untagged identifier is issuer name plus serial number. It is looked up in the
                // core store linked with this signature's store. If nothing matches,
                // SigningCertificate stays null, and ValidateSignature later reports
                // SigningCertificateNotFound for this signer.
                var issuerAndSerialNumber = IssuerAndSerialNumber.GetInstance(signerInfo_.SignerID.ID);
                signerInfo.SigningCertificate = CoreCertificateStore
                    .GetCoreOrLinkedWithCore(store)
                    .GetCertificate(Name.GetInstance(issuerAndSerialNumber.Name), issuerAndSerialNumber.SerialNumber.ToNetBigInteger());
            }

            // The chain is filled only when a certificate was found, using every certificate
            // gathered in the store up to and including this signer.
            if (signerInfo.SigningCertificate != null)
            {
                signerInfo.SigningCertificate.TryFillChain(store);
            }

            /* signature value */
            signerInfo.SignatureValue = signerInfo_.EncryptedDigest.GetOctets();

            return signerInfo;
        }

        /// <summary>
        /// Buffers the whole content in memory. It throws the same InvalidOperationException as
        /// WriteEncapsulatedContent when neither encapsulated nor external content exists.
        /// </summary>
        public byte[] GetEncapsulatedContent()
        {
            using (var stream = new MemoryStream())
            {
                WriteEncapsulatedContent(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Encapsulated content takes precedence. External data is used only when the signature
        /// carries no content, even if both are available.
        /// </summary>
        public void WriteEncapsulatedContent(Stream stream)
        {
            if (HasEncapsulatedContent)
            {
                signedData.EncapsulatedContentInfo.Content.Write(stream);
            }
            else if (externalData != null)
            {
                // Rewinds first, because an earlier hash or copy may have left the stream at its
                // end. Without the rewind, a second call would copy nothing.
                tryRewindExternalDataStream();
                externalData.CopyTo(stream);
            }
            else
            {
                throw new InvalidOperationException(Culture.GetString(CultureKeys.NoEncapsulatedContent));
            }
        }


        /// <summary>
        /// Non-seekable input is buffered into memory so that later reads can rewind it. The new
        /// stream replaces any earlier one. Digests already cached in messageDigests stay in place
        /// and are preferred by canCheckMessageDigest over this data.
        /// </summary>
        public void SetExternalData(Stream stream)
        {
            if (!stream.CanSeek)
            {
                stream = new MemoryStream(InternalUtil.ReadStreamToEnd(stream));
            }
            externalData = stream;
        }

        /// <summary>
        /// Returns the seekable stream stored by SetExternalData, or null if none was set. Its
        /// position may be anywhere.
        /// </summary>
        internal Stream GetExternalData()
        {
            return externalData;
        }

        /// <summary>
        /// MemoryStream wraps the caller's array without copying it, so changing the array
        /// afterwards changes the data that gets hashed.
        /// </summary>
        public void SetExternalData(byte[] content)
        {
            var stream = new MemoryStream(content);
            SetExternalData(stream);
        }

        /// <summary>
        /// Reads the entire file into memory at once, so the file is not held open afterwards.
        /// </summary>
        public void SetExternalData(string path)
        {
            SetExternalData(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Supplies a precomputed content digest, so the message-digest check can run without the
        /// content itself. CheckLength tests the value against the algorithm's output size before
        /// anything is stored.
        /// </summary>
        public void SetExternalDataDigest(DigestAlgorithm digestAlgorithm, byte[] digestValue)
        {
            if (digestAlgorithm == null || digestValue == null)
            {
                throw new ArgumentNullException();
            }
            digestAlgorithm.CheckLength(digestValue);
            // The first value for an algorithm wins, and later calls for the same algorithm are
            // silently ignored. A digest cached during an earlier validation also blocks later
            // calls for that algorithm.
            if (!messageDigests.ContainsKey(digestAlgorithm))
            {
                messageDigests[digestAlgorithm] = digestValue;
            }
        }

        /// <summary>
        /// A signer without signed attributes is PKCS#7 basic: its signature covers the content, or
        /// a digest, directly rather than an attribute set.
        /// </summary>
        private void setPkcs7Basic(CadesSignerInfo signerInfo)
        {
            if (signerInfo.SignedAttributesEncoded != null)
            {
                signerInfo.IsPkcs7Basic = false;
                return;
            }

            // is PKCS#7 basic
            signerInfo.IsPkcs7Basic = true;

            // For an attached basic signature, content exactly as long as the digest output is
            // taken to be the message digest itself. For example, with a DigestAlgorithm whose
            // ByteLength is 32, a 32-byte content becomes MessageDigest, while a 100-byte content
            // leaves MessageDigest unset.
            if (isAttached && HasEncapsulatedContent)
            {
                // HasEncapsulatedContent was checked just above, so WriteEncapsulatedContent
                // cannot reach its throwing branch here.
                byte[] encapsulatedContent;
                using (var stream = new MemoryStream())
                {
                    WriteEncapsulatedContent(stream);
                    encapsulatedContent = stream.ToArray();
                }

                if (signerInfo.DigestAlgorithm.ByteLength == encapsulatedContent.Length)
                {
                    signerInfo.SetMessageDigestValue(encapsulatedContent);
                }
            }
        }

        /// <summary>
        /// Only moves a stream that can seek and is not already at its start. A null or
        /// non-seekable stream is left as it is.
        /// </summary>
        private void tryRewindExternalDataStream()
        {
            if (externalData != null && externalData.CanSeek && externalData.Position != 0)
            {
                externalData.Position = 0;
            }
        }

        /// <summary>
        /// Decides whether a computed content digest exists to compare with the signer's message
        /// digest, and returns it through computedDigest. It checks, in order: no digest attribute,
        /// then a cached digest, then PKCS#7 basic, then encapsulated content, then external data.
        /// If none of these applies, it throws instead of returning false.
        /// </summary>
        private bool canCheckMessageDigest(CadesSignerInfo signerInfo, out byte[] computedDigest)
        {
            computedDigest = null;
            DigestAlgorithm digestAlgorithm = signerInfo.DigestAlgorithm;

            // Without a digest value there is nothing to compare against. Returning false here
            // also means the caller never compares against a null digest.
            if (signerInfo.MessageDigest == null)
            {
                return false;
            }

            // A cached digest wins over the content itself, including digests supplied through
            // SetExternalDataDigest.
            if (messageDigests.TryGetValue(digestAlgorithm, out computedDigest))
            {
                return true;
            }

            // PKCS#7 basic signers are hashed only when the signature is attached, carries content
            // and external data is also set. In that case the external data is hashed and the
            // result is not cached. Every other basic case returns false.
            if (signerInfo.IsPkcs7Basic)
            {
                if (isAttached && HasEncapsulatedContent && externalData != null)
                {
                    tryRewindExternalDataStream();
                    computedDigest = digestAlgorithm.ComputeHash(externalData);
                    return true;
                }
                return false;
            }

            if (HasEncapsulatedContent)
            {
                computedDigest = signedData.EncapsulatedContentInfo.Content.ComputeDigest(digestAlgorithm);
                // Add cannot hit a duplicate key, because TryGetValue just failed for this same
                // algorithm.
                messageDigests.Add(digestAlgorithm, computedDigest);
                return true;
            }

            // For detached content the stream is rewound before hashing, because an earlier
            // signer's hash or copy may have left it at the end.
            if (externalData != null)
            {
                tryRewindExternalDataStream();
                computedDigest = digestAlgorithm.ComputeHash(externalData);
                messageDigests.Add(digestAlgorithm, computedDigest);
                return true;
            }

            // Reached only for a signer that has a digest attribute when there is no cached
            // digest, no encapsulated content and no external data. The exception propagates out
            // of ValidateSignature.
            throw new MissingDataDigestException(digestAlgorithm);
        }

        /// <summary>
        /// A fixed policy is wrapped in CadesStaticPolicyMapper. The cast selects the per-signer
        /// mapper overload.
        /// </summary>
        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(CadesPolicySpec policy, ValidationContext validationContext)
        {
            return ValidateAllSignatures((ICadesPolicyMapperBySignerInfo)new CadesStaticPolicyMapper(policy), validationContext);
        }

        /// <summary>
        /// A mapper that does not look at the signer is adapted into the per-signer form before
        /// validation.
        /// </summary>
        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(ICadesPolicyMapper policyMapper, ValidationContext validationContext)
        {
            return ValidateAllSignatures(new CadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), validationContext);
        }

        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(ICadesPolicyMapperBySignerInfo policyMapper, ValidationContext validationContext)
        {
            // The named argument passes only the context, so the date and the CRL store stay null.
            return validateAllSignatures(policyMapper, validationContext: validationContext);
        }

        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(CadesPolicySpec policy, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            return ValidateAllSignatures((ICadesPolicyMapperBySignerInfo)new CadesStaticPolicyMapper(policy), dateReference, crlStore);
        }

        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(ICadesPolicyMapper policyMapper, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            return ValidateAllSignatures(new CadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), dateReference, crlStore);
        }

        public Dictionary<CadesSignerInfo, ValidationResults> ValidateAllSignatures(ICadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            return validateAllSignatures(policyMapper, dateReference, crlStore);
        }

        /// <summary>
        /// Each signer is validated independently, and each result is stored under its
        /// CadesSignerInfo key. An exception from any single signer, such as a null policy or
        /// missing data, aborts the whole loop.
        /// </summary>
        private Dictionary<CadesSignerInfo, ValidationResults> validateAllSignatures(ICadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null, ValidationContext validationContext = null)
        {
            Dictionary<CadesSignerInfo, ValidationResults> results = new Dictionary<CadesSignerInfo, ValidationResults>();
            foreach (CadesSignerInfo signerInfo in Signers)
            {
                results[signerInfo] = ValidateSignature(
                    signerInfo,
                    policyMapper,
                    dateReference,
                    crlStore,
                    validationContext);
            }
            return results;
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, CadesPolicySpec policy, ValidationContext validationContext)
        {
            return ValidateSignature(signerInfo, (ICadesPolicyMapperBySignerInfo)new CadesStaticPolicyMapper(policy), validationContext);
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, ICadesPolicyMapper policyMapper, ValidationContext validationContext)
        {
            return ValidateSignature(signerInfo, new CadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), validationContext);
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, ICadesPolicyMapperBySignerInfo policyMapper, ValidationContext validationContext)
        {
            // Passes null for both the date reference and the CRL store, so the dates come only
            // from the timestamp layers or from the context.
            return ValidateSignature(signerInfo, policyMapper, null, null, validationContext);
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, CadesPolicySpec policy, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            return ValidateSignature(signerInfo, (ICadesPolicyMapperBySignerInfo)new CadesStaticPolicyMapper(policy), dateReference, crlStore);
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, ICadesPolicyMapper policyMapper, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            return ValidateSignature(signerInfo, new CadesPolicyMapperBySignerInfoFromSimpleMapper(policyMapper), dateReference, crlStore);
        }

        public ValidationResults ValidateSignature(CadesSignerInfo signerInfo, ICadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference = null, IReferencedCrlStore crlStore = null)
        {
            // Passes a null context. validateLayers then builds its own context only if a date
            // reference is known.
            return ValidateSignature(signerInfo, policyMapper, dateReference, crlStore, null);
        }

        /// <summary>
        /// Also the overload that timestamp validation calls with a plain policy. The
        /// CadesStaticPolicyMapper argument resolves to the per-signer mapper overload below.
        /// </summary>
        internal ValidationResults ValidateSignature(CadesSignerInfo signerInfo, CadesPolicySpec policy, DateTimeOffset? dateReference, IReferencedCrlStore crlStore, ValidationContext validationContext)
        {
            return ValidateSignature(signerInfo, new CadesStaticPolicyMapper(policy), dateReference, crlStore, validationContext);
        }

        /// <summary>
        /// Runs every check on one signer and merges the results. The early returns cover a missing
        /// signing certificate and a rejected policy.
        /// </summary>
        internal ValidationResults ValidateSignature(CadesSignerInfo signerInfo, ICadesPolicyMapperBySignerInfo policyMapper, DateTimeOffset? dateReference, IReferencedCrlStore crlStore, ValidationContext validationContext)
        {
            // A signer that is not in this object's Signers list is rejected, for example one
            // taken from a different CadesSignature.
            if (!Signers.Contains(signerInfo))
            {
                throw new InvalidOperationException(Culture.GetString(CultureKeys.ChainDoesNotContain));
            }

            ValidationResults results = new ValidationResults();

            // Every later step needs the signing certificate, so a missing certificate yields this
            // single error and nothing else is checked.
            if (signerInfo.SigningCertificate == null)
            {
                results.AddError(new ValidationItem(ValidationItemTypes.SigningCertificateNotFound));
                return results;
            }

            CadesPolicySpec policy;
            // get the policy that will be used to validate the signature
            try
            {
                // A mapper that rejects the signature's policy produces an error result instead of
                // an exception.
                policy = policyMapper.GetPolicy(signerInfo);
            }
            catch (UnacceptableSignaturePolicyException ex)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.UnacceptableSignaturePolicy,
                    ex.Message));
                return results;
            }

            // A mapper that returns null is treated as a caller error and throws rather than
            // producing a result.
            if (policy == null)
            {
                throw new ArgumentNullException(Culture.GetString(CultureKeys.ValidationPolicyMustNotBeNull));
            }

            // Each step returns its own results, and all of them run even when an earlier one
            // failed. The timestamp layers come last, because they validate the signing
            // certificate at the date derived from the timestamps.
            results.MergeWith(validateContentTypeAndMessageDigest(signerInfo, policy));
            results.MergeWith(validateSigningCertificateAttribute(signerInfo, policy));
            results.MergeWith(validateSignatureValue(signerInfo, policy));
            results.MergeWith(validateOtherSignedAttributes(signerInfo, policy));
            results.MergeWith(validateUnsignedAttributesPresence(signerInfo, policy));
            results.MergeWith(validateLayers(signerInfo, policy, dateReference, crlStore, validationContext));

            return results;
        }

        /// <summary>
        /// Levels that are neither required nor forbidden add nothing at all: no failure and no
        /// passed check.
        /// </summary>
        private static void validateSignedAttributePresence(ValidationResults results, string oid, ValidationRequirementLevels requirementLevel, bool isPresent)
        {
            if (InternalUtil.IsRequired(requirementLevel))
            {
                if (!isPresent)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.RequiredSignedAttributeMissing,
                            oid),
                        requirementLevel);
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.RequiredSignedAttrPresent, oid)
                    );
                }
            }
            else if (InternalUtil.IsForbidden(requirementLevel))
            {
                if (isPresent)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.ForbiddenSignedAttributePresent,
                            oid),
                        requirementLevel);
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.ForbiddenSignedAttrNotPresent, oid)
                    );
                }
            }
        }

        /// <summary>
        /// Works the same way as the signed-attribute check, but reports the unsigned-attribute
        /// item types.
        /// </summary>
        private static void validateUnsignedAttributePresence(ValidationResults results, string oid, ValidationRequirementLevels requirementLevel, bool isPresent)
        {
            if (InternalUtil.IsRequired(requirementLevel))
            {
                if (!isPresent)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.RequiredUnsignedAttributeMissing,
                            oid),
                        requirementLevel);
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.RequiredUnsignedAttrPresent, oid)
                    );
                }
            }
            else if (InternalUtil.IsForbidden(requirementLevel))
            {
                if (isPresent)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.ForbiddenUnsignedAttributePresent,
                            oid),
                        requirementLevel);
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.ForbiddenUnsignedAttrNotPresent, oid)
                    );
                }
            }
        }

        /// <summary>
        /// Absent attributes are reported as failures at the policy's validation levels. Attributes
        /// that cannot be decoded become errors. The content is hashed only after all these
        /// preliminary checks leave the results valid.
        /// </summary>
        private ValidationResults validateContentTypeAndMessageDigest(CadesSignerInfo signerInfo, CadesPolicySpec policy)
        {
            var results = new ValidationResults();

            CmsContentType contentType;
            try
            {
                contentType = signerInfo.EncapsultedContentType;
                if (contentType == null)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.RequiredSignedAttributeMissing,
                            Language.GetString(CultureKeys.AttributeName_ContentType)),
                        policy.ValidationLevels);
                }
            }
            catch
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.DecodeError,
                    Language.GetString(CultureKeys.AttributeName_ContentType)));
                // A content type that fails to decode is treated as absent, so the comparison with
                // the SignedData content type further down is skipped.
                contentType = null;
            }

            byte[] messageDigest = null;
            try
            {
                messageDigest = signerInfo.MessageDigest;
                if (messageDigest == null)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.RequiredSignedAttributeMissing,
                            Language.GetString(CultureKeys.AttributeName_MessageDigest)),
                        policy.ValidationLevels);
                }
            }
            catch
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.DecodeError,
                    Language.GetString(CultureKeys.AttributeName_MessageDigest)));
            }

            // The digest algorithm must be one of those the policy allows. Whether this failure
            // becomes an error depends on policy.ValidationLevels.
            if (!policy.DigestAlgorithms.Contains(signerInfo.DigestAlgorithm))
            {
                results.AddFailure(new ValidationItem(
                    ValidationItemTypes.AlgorithmNotAllowed,
                    null,
                    Language.GetString<ValidationMessageKeys>(ValidationMessageKeys.AlgorithmNotAllowed, signerInfo.DigestAlgorithm.Name)),
                    policy.ValidationLevels);
            }

            // If any earlier item made the results invalid, the content is neither hashed nor
            // compared.
            if (!results.IsValid)
            {
                return results;
            }

            // The signed content-type attribute must name the same type as the SignedData's
            // encapsulated content.
            if (contentType != null && contentType != signedData.EncapsulatedContentInfo.ContentType)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.ContentTypeMismatch));
            }

            byte[] computedDigest;
            // canCheckMessageDigest returns false whenever MessageDigest is null, so the
            // comparison never runs against a null digest. It can throw
            // MissingDataDigestException, which is not caught here.
            if (canCheckMessageDigest(signerInfo, out computedDigest) && !messageDigest.ByteArraySequenceEqual(computedDigest))
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.MessageDigestMismatch));
            }

            // The passed check is recorded only when both attributes were actually present, not
            // when their absence was merely tolerated by the levels.
            if (results.IsValid && messageDigest != null && contentType != null)
            {
                results.AddPassedCheck(
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.ContentTypeAndMessageDisgetValid)
                );
            }

            return results;
        }

        /// <summary>
        /// A disallowed signature algorithm is reported, but the signature is still verified, so
        /// both outcomes appear in the results.
        /// </summary>
        private ValidationResults validateSignatureValue(CadesSignerInfo signerInfo, CadesPolicySpec policy)
        {
            var results = new ValidationResults();

            if (!policy.SignatureAlgorithms.Contains(signerInfo.SignatureAlgorithm))
            {
                results.AddFailure(new ValidationItem(
                    ValidationItemTypes.AlgorithmNotAllowed,
                    null,
                    Language.GetString<ValidationMessageKeys>(ValidationMessageKeys.AlgorithmNotAllowed, signerInfo.SignatureAlgorithm.Name)),
                    policy.ValidationLevels);
            }

            // A null result means there is no data to verify: no signed attributes, no attached
            // digest and no content. The check stops with an error.
            byte[] dataSigned = getDataSigned(signerInfo);
            if (dataSigned == null)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.SignatureAlgorithmValidationFailed,
                    Language.GetString(CultureKeys.DataSignedInexistent)));
                return results;
            }

            // ValidateSignature has already made sure SigningCertificate is not null. The CSP is
            // built for the signer's signature algorithm and verifies the signature value over
            // dataSigned.
            var csp = signerInfo.SigningCertificate.GetSignatureCsp(signerInfo.SignatureAlgorithm);
            if (!csp.VerifyData(dataSigned, signerInfo.SignatureValue))
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.SignatureAlgorithmValidationFailed));
            }

            // The passed check also requires the algorithm check above to have left the results
            // valid.
            if (results.IsValid)
            {
                results.AddPassedCheck(
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.SignatureValueValid)
                );
            }

            return results;
        }

        /// <summary>
        /// Chooses the bytes the signature covers: the encoded signed attributes if they exist,
        /// otherwise the message digest of an attached signature, otherwise the full content. For a
        /// detached PKCS#7 basic signature with external data, the entire external content is read
        /// into memory.
        /// </summary>
        private byte[] getDataSigned(CadesSignerInfo signerInfo)
        {
            if (signerInfo.SignedAttributesEncoded != null)
            {
                return signerInfo.SignedAttributesEncoded;
            }
            else if (isAttached && signerInfo.MessageDigest != null)
            {
                // The MessageDigest here can come from setPkcs7Basic, where attached content the
                // length of a digest was taken as the digest.
                return signerInfo.MessageDigest;
            }
            else if (!HasEncapsulatedContent && externalData == null)
            {
                // Returning null lets validateSignatureValue report missing data instead of
                // letting WriteEncapsulatedContent throw.
                return null;
            }
            else
            {
                using (var stream = new MemoryStream())
                {
                    WriteEncapsulatedContent(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Checks the signing-certificate attribute against the required or forbidden level, then
        /// compares its digest and its optional issuer and serial with the certificate that was
        /// actually resolved.
        /// </summary>
        private ValidationResults validateSigningCertificateAttribute(CadesSignerInfo signerInfo, CadesPolicySpec policy)
        {
            var results = new ValidationResults();

            DigestAlgorithmAndValue signingCertificateDigest;
            try
            {
                // Reading SigningCertificateDigest may throw while decoding the attribute. The
                // catch below turns that into a DecodeError and skips the digest comparison.
                signingCertificateDigest = signerInfo.SigningCertificateDigest;
                if (InternalUtil.IsRequired(policy.AttributeValidation.SigningCertificateAttribute) && signingCertificateDigest == null)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.RequiredSignedAttributeMissing,
                            Language.GetString(CultureKeys.AttributeName_SigningCertificate)),
                        policy.AttributeValidation.SigningCertificateAttribute);
                }
                else if (InternalUtil.IsForbidden(policy.AttributeValidation.SigningCertificateAttribute) && signingCertificateDigest != null)
                {
                    results.AddFailure(
                        new ValidationItem(
                            ValidationItemTypes.ForbiddenSignedAttributePresent,
                            Language.GetString(CultureKeys.AttributeName_SigningCertificate)),
                        policy.AttributeValidation.SigningCertificateAttribute);
                }
            }
            catch
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.DecodeError,
                    Language.GetString(CultureKeys.AttributeName_SigningCertificate)));
                signingCertificateDigest = null;
            }

            if (signingCertificateDigest != null)
            {
                // The resolved certificate's encoding is hashed with the algorithm named in the
                // attribute. The result must equal the stored value byte for byte.
                byte[] computedDigest = signingCertificateDigest.Algorithm.ComputeHash(signerInfo.SigningCertificate.EncodedValue);
                if (!computedDigest.ByteArraySequenceEqual(signingCertificateDigest.Value))
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SigningCertificateDigestMismatch),
                        policy.ValidationLevels);
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.SigningCertificateDigestValid)
                    );
                }
            }

            // Issuer and serial are optional parts of the attribute. They are compared only when
            // an issuer name is present, and each mismatch is reported separately.
            if (signerInfo.SigningCertificateAttribute != null &&
                signerInfo.SigningCertificateAttribute.IssuerName != null)
            {
                if (!signerInfo.SigningCertificateAttribute.IssuerName.IsEquivalent(signerInfo.SigningCertificate.IssuerName))
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SigningCertificateIssuerMismatch),
                        policy.ValidationLevels
                    );
                }
                if (signerInfo.SigningCertificate.SerialNumber != signerInfo.SigningCertificateAttribute.SerialNumber)
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SigningCertificateSerialNumberMismatch),
                        policy.ValidationLevels
                    );
                }
            }

            return results;
        }

        /// <summary>
        /// Checks the policy-identifier and signing-time attributes against the policy and the
        /// certificate, then flags signed attributes outside a fixed set of known OIDs.
        /// </summary>
        private ValidationResults validateOtherSignedAttributes(CadesSignerInfo signerInfo, CadesPolicySpec policy)
        {
            ValidationResults results = new ValidationResults();

            /* check signature policy */
            validateSignedAttributePresence(
                results,
                Language.GetString(CultureKeys.AttributeName_SignaturePolicy),
                policy.AttributeValidation.SignaturePolicyIdentifier,
                signerInfo.SignaturePolicy != null);
            // The OID and digest are compared only when the policy specifies them. A null
            // PolicyOid or PolicyDigest accepts any value.
            if (signerInfo.SignaturePolicy != null)
            {
                if (policy.PolicyOid != null &&
                    signerInfo.SignaturePolicy.Oid != policy.PolicyOid)
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SignaturePolicyMismatch,
                        Language.GetString(CultureKeys.SignaturePolicyOidMismatch),
                        new object[]{
                            signerInfo.SignaturePolicy.Oid,
                            policy.PolicyOid
                        }),
                        policy.ValidationLevels);
                }

                if (policy.PolicyDigest != null &&
                    !signerInfo.SignaturePolicy.Digest.Equals(policy.PolicyDigest))
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SignaturePolicyMismatch,
                        Language.GetString(CultureKeys.SignaturePolicyDigestMismatch)),
                        policy.ValidationLevels);
                }
            }

            /* check signing time */
            validateSignedAttributePresence(
                results,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.SigningTime),
                policy.AttributeValidation.SigningTime,
                signerInfo.SigningTime.HasValue);
            // The signing time must lie within the certificate's validity. The comparisons are
            // strict, so a signing time exactly equal to ValidityStart or ValidityEnd passes. A
            // time before the start is reported against the start date, and one after the end
            // against the end date.
            if (signerInfo.SigningTime.HasValue)
            {
                if (signerInfo.SigningTime.Value < signerInfo.SigningCertificate.ValidityStart)
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SigningTimeOutOfCertificateValidity,
                        Language.GetString(CultureKeys.SigningTimeCertificateValidityError),
                        signerInfo.SigningTime.Value, signerInfo.SigningCertificate.ValidityStart),
                        policy.ValidationLevels
                    );
                }
                else if (signerInfo.SigningTime.Value > signerInfo.SigningCertificate.ValidityEnd)
                {
                    results.AddFailure(new ValidationItem(
                        ValidationItemTypes.SigningTimeOutOfCertificateValidity,
                        Language.GetString(CultureKeys.SigningTimeCertificateValidityError),
                        signerInfo.SigningTime.Value, signerInfo.SigningCertificate.ValidityEnd),
                        policy.ValidationLevels
                    );
                }
                else
                {
                    results.AddPassedCheck(
                        Language.GetString<CadesMessageKeys>(CadesMessageKeys.SigningTimeAttrCoherent)
                    );
                }
            }

            /* test for unknown signed attributes */
            string[] knownOids = {
                Oids.ContentTypeAttribute,
                Oids.MessageDigestAttribute,
                Oids.SigningCertificateAttribute,
                Oids.SigningCertificateV2Attribute,
                Oids.SignaturePolicyIdentifierAttribute,
                Oids.SigningTimeAttribute,
                Oids.SignerAttributeAttribute,
                Oids.CommitmentTypeAttribute
            };
            // list all unknown attributes
            var unknownAttrs = signerInfo.SignedAttributes.FindAll(delegate(Attribute attr)
            {
                // OIDs are matched by exact string comparison, so any attribute type not in
                // knownOids counts as unknown.
                return !knownOids.Any(delegate(string oid) { return oid == attr.AttrType.Id; });
            });
            // All unknown attributes go into one failure, joined with ", " using each Attribute's
            // string form.
            if (unknownAttrs.ListAny())
            {
                results.AddFailure(new ValidationItem(
                    ValidationItemTypes.UnknownSignedAttributesPresent,
                    string.Join(", ", unknownAttrs)),
                    policy.ValidationLevels
                );
            }
            else
            {
                results.AddPassedCheck(
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.NoUnknownSignedAttrPresent)
                );
            }

            return results;
        }

        /// <summary>
        /// Presence results are collected separately first, so the summary passed check reflects
        /// only the seven presence checks and not the unknown-attribute test.
        /// </summary>
        private ValidationResults validateUnsignedAttributesPresence(CadesSignerInfo signerInfo, CadesPolicySpec policy)
        {
            ValidationResults results = new ValidationResults();

            /* check presence/absence of unsigned attributes */
            ValidationResults presenceResults = new ValidationResults();
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.SignatureTimestamp),
                policy.AttributeValidation.SignatureTimestamp,
                signerInfo.SignatureTimeStamps.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.CompleteCertificateReferences),
                policy.AttributeValidation.CompleteCertificateReferences,
                signerInfo.CompleteCertificateRefs.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.CompleteRevocationReferences),
                policy.AttributeValidation.CompleteRevocationReferences,
                signerInfo.CompleteRevocationRefs.CrlReferences.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.CadesCTimestamp),
                policy.AttributeValidation.CadesCTimeStamp,
                signerInfo.CadesCTimestamps.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.CertificateValues),
                policy.AttributeValidation.CertificateValues,
                signerInfo.CertificateValues.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.RevocationValues),
                policy.AttributeValidation.RevocationValues,
                signerInfo.RevocationValues.Crls.ListAny());
            validateUnsignedAttributePresence(
                presenceResults,
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.ArchiveTimestamp),
                policy.AttributeValidation.ArchiveTimestamp,
                signerInfo.ArchiveTimestamps.ListAny());
            // The summary passed check is added only when none of the presence checks produced an
            // error or a warning.
            if (!presenceResults.HasErrors && !presenceResults.HasWarnings)
            {
                presenceResults.AddPassedCheck(
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.NoRequiredUnsignedAttrMissing)
                );
            }
            results.MergeWith(presenceResults);

            /* test for unknown unsigned attributes */
            string[] knownOids = {
                Oids.SignatureTimestampAttribute,
                Oids.CompleteCerticateRefsAttribute,
                Oids.CompleteRevocationRefsAttribute,
                Oids.CadesCTimestampAttribute,
                Oids.CertificateValuesAttribute,
                Oids.RevocationValuesAttribute,
                Oids.CertCrlTimestamp,
                Oids.ArchiveTimestamp
            };
            // list all unknown attributes
            var unknownAttrs = signerInfo.UnsignedAttributes.FindAll(attr => !knownOids.Any(oid => oid == attr.AttrType.Id));
            // CertCrlTimestamp is accepted as known here, even though no presence check above
            // covers it.
            if (unknownAttrs.ListAny())
            {
                results.AddFailure(new ValidationItem(
                    ValidationItemTypes.UnknownUnsignedAttributesPresent,
                    string.Join(", ", unknownAttrs)),
                    policy.ValidationLevels
                );
            }
            else
            {
                results.AddPassedCheck(
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.NoUnknownUnsignedAttrPresent)
                );
            }

            return results;
        }
        /// <summary>
        /// Looks up by issuer and serial number among the embedded certificates plus every signer's
        /// certificate-values attribute.
        /// </summary>
        PKCertificate ICertificateStore.GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            return store.GetCertificate(issuerName, serialNumber);
        }
        /// <summary>
        /// Looks up by subject key identifier in the same store used when the signers were decoded.
        /// </summary>
        PKCertificate ICertificateStore.GetCertificate(byte[] subjectKeyIdentifier)
        {
            return store.GetCertificate(subjectKeyIdentifier);
        }
        /// <summary>
        /// Returns every stored certificate with the given subject, as the store reports them.
        /// </summary>
        List<PKCertificate> ICertificateStore.GetCertificates(Name subjectName)
        {
            return store.GetCertificates(subjectName);
        }

        /// <summary>
        /// Performs validation of the signature layer plus all the timestamps added to the signature.
        /// When a timestamp is validated, the process starts again to validate that timestamp.
        /// </summary>
        private ValidationResults validateLayers(CadesSignerInfo signerInfo, CadesPolicySpec policy, DateTimeOffset? dateReference, IReferencedCrlStore crlStore, ValidationContext validationContext)
        {
            ValidationResults results = new ValidationResults();
            // Declared for the signature-timestamp layer. No statement in this method reads or
            // changes it.
            bool useSignatureTimestamp = false;
            bool useCadesCTimestamp = false;

            ValidationResults currentResult;

            ValidationContext addedContext = null;

            // Starts true when the caller supplied a date. A valid archive timestamp sets it to
            // true and a valid CAdES-C timestamp sets it to false. It chooses between the
            // signature-wide CRL store and the signer's CRL store.
            bool useCurrentDateAsReference = dateReference.HasValue;

            // archive timestamps
            DateTimeOffset? archiveTimestampDate;
            // Archive timestamps are checked first, at the caller's date. A valid chain of them
            // moves the reference date back to the oldest valid archive time.
            currentResult = validateArchiveTimestamps(signerInfo, policy, crlStore, dateReference, validationContext, out archiveTimestampDate);
            if (currentResult.IsValid)
            {
                // A different date can only come from a valid archive timestamp's GenTime, so
                // reading .Value is guaranteed to succeed here. For example, with no caller date
                // and one valid archive timestamp at time T, dateReference becomes T.
                if (archiveTimestampDate != dateReference)
                {
                    dateReference = archiveTimestampDate.Value;
                    useCurrentDateAsReference = true;
                    results.AddPassedCheck(new ValidationItem(
                            ValidationItemTypes.Success,
                            currentResult,
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampValidProceedWithDate),
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.ArchiveTimestamp), archiveTimestampDate.Value));
                }
            }
            else
            {
                // Describes the date that is used instead: either the current date or the supplied
                // reference date.
                string strDate = dateReference == null ? Language.GetString<CadesMessageKeys>(CadesMessageKeys.CurrentDate) : String.Format(Culture.GetString(CultureKeys.Date_0_EqualsTo_1), Language.GetString<CadesMessageKeys>(CadesMessageKeys.Date), dateReference);
                results.AddWarning(new ValidationItem(
                    ValidationItemTypes.InvalidArchiveTimestamp,
                    currentResult,
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampNotValidIgnoreAndProceed),
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.ArchiveTimestamp), strDate));
            }

            // CAdES-C timestamp
            DateTimeOffset? cadesCTimestampDate;
            // CAdES-C timestamps are checked at the date reached so far. If one is valid, its
            // earliest GenTime replaces the date, and the signer's own references and values
            // become the CRL source.
            currentResult = validateCadesCTimestamps(signerInfo, policy, crlStore, dateReference, validationContext, out cadesCTimestampDate);
            if (currentResult.IsValid)
            {
                if (cadesCTimestampDate.HasValue)
                {
                    dateReference = cadesCTimestampDate.Value;
                    useCurrentDateAsReference = false;
                    useCadesCTimestamp = true;
                    results.AddPassedCheck(new ValidationItem(
                            ValidationItemTypes.Success,
                            currentResult,
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampValidProceedWithDate),
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.CadesCTimestamp), cadesCTimestampDate));
                }
            }
            else
            {
                string strDate = dateReference == null ? Language.GetString<CadesMessageKeys>(CadesMessageKeys.CurrentDate) : String.Format(Culture.GetString(CultureKeys.Date_0_EqualsTo_1), Language.GetString<CadesMessageKeys>(CadesMessageKeys.Date), dateReference);
                results.AddWarning(new ValidationItem(
                    ValidationItemTypes.InvalidArchiveTimestamp,
                    currentResult,
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampNotValidIgnoreAndProceed),
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.CadesCTimestamp), strDate));
            }

            // validation context
            if (dateReference != null)
            {
                // When a date is known, a context is built with that date and this signature as
                // the certificate store. It is then merged with the caller's context.
                addedContext = new ValidationContext()
                {
                    DateReference = dateReference.Value,
                    CertificateStore = this
                };

                // The signature-wide CRL store applies when the date comes from the caller or an
                // archive timestamp. A date from a CAdES-C timestamp uses the signer-level store
                // instead.
                if (useCurrentDateAsReference)
                {
                    addedContext.CrlStore = new CadesSignatureCrlStore(this, crlStore);
                }
                else
                {
                    addedContext.CrlStore = new CadesSignerInfoCrlStore(signerInfo, crlStore, useCadesCTimestamp);
                }

                InternalUtil.Merge(addedContext, validationContext, true);
            }
            else
            {
                // Without any date, the caller's context is passed through unchanged, and it may
                // be null.
                addedContext = validationContext;
            }

            // signature timestamps
            DateTimeOffset? signatureTimestampDate;
            // Signature timestamps are validated within the context built above. Their date does
            // not change dateReference, but it does decide the date for the certificate check
            // below.
            currentResult = validateSignatureTimestamps(signerInfo, policy, crlStore, dateReference, addedContext, out signatureTimestampDate);
            if (currentResult.IsValid)
            {
                if (signatureTimestampDate.HasValue)
                {
                    results.AddPassedCheck(new ValidationItem(
                            ValidationItemTypes.Success,
                            currentResult,
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampValidProceedWithDate),
                            Language.GetString<CadesMessageKeys>(CadesMessageKeys.SignatureTimestamp), signatureTimestampDate));
                }
            }
            else
            {
                string strDate = dateReference == null ? Language.GetString<CadesMessageKeys>(CadesMessageKeys.CurrentDate) : String.Format(Culture.GetString(CultureKeys.Date_0_EqualsTo_1), Language.GetString<CadesMessageKeys>(CadesMessageKeys.Date), dateReference);
                results.AddWarning(new ValidationItem(
                    ValidationItemTypes.InvalidArchiveTimestamp,
                    currentResult,
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampNotValidIgnoreAndProceed),
                    Language.GetString<CadesMessageKeys>(CadesMessageKeys.SignatureTimestamp), strDate));
            }

            // The date for the certificate check is the earliest valid signature-timestamp time,
            // otherwise the layered date, otherwise the context's date. For example, with a valid
            // archive timestamp at T1 and a valid signature timestamp at T0, the signing
            // certificate is validated at T0.
            DateTimeOffset? nextDateReference = signatureTimestampDate;
            if (nextDateReference == null)
            {
                nextDateReference = dateReference;
            }
            // If all three sources are null, the certificate is validated with a null
            // DateReference and whatever context was passed in.
            if (nextDateReference == null && addedContext != null)
            {
                nextDateReference = addedContext.DateReference;
            }

            // validation options
            CertificateValidationOptions options = new CertificateValidationOptions(policy)
            {
                CertificateStore = this,
                DateReference = nextDateReference,
                ValidationContext = addedContext,
                GracePeriodCatalog = policy.GracePeriodCatalog,
                ValidationLevels = policy.ValidationLevels
            };

            // validate the signature
            results.MergeWith(signerInfo.SigningCertificate.Validate(options));

            // The signing-certificate validation results were merged just above, together with the
            // pass and warning items of every timestamp layer.
            return results;
        }

        /// <summary>
        /// Valid input is returned as the same object. Otherwise a new result holds the old
        /// warnings followed by the old errors, all now as warnings. Passed checks are not carried
        /// over.
        /// </summary>
        private ValidationResults convertErrorsToWarnings(ValidationResults validationResults)
        {
            ValidationResults results = new ValidationResults();

            if (validationResults.IsValid)
            {
                return validationResults;
            }

            // all warnings are kept as warnings
            foreach(ValidationItem item in validationResults.Warnings)
            {
                results.AddWarning(item);
            }

            // errors are converted to warnings
            foreach(ValidationItem item in validationResults.Errors)
            {
                results.AddWarning(item);
            }

            return results;
        }

        private ValidationResults validateArchiveTimestamps(
            CadesSignerInfo signerInfo,
            CadesPolicySpec basePolicy,
            IReferencedCrlStore crlStore,
            DateTimeOffset? dateReference,
            ValidationContext baseValidationContext,
            out DateTimeOffset? usedDateReference)
        {
            // Local copy that moves back with each valid timestamp, while dateReference keeps the
            // original value for the final comparison.
            DateTimeOffset? DateReference = dateReference;
            usedDateReference = DateReference;

            ValidationResults results = new ValidationResults();
            ValidationResults currentResult;

            // The newest timestamp is checked with CurrentArchiveTimestampPolicy. After each
            // timestamp handled without an exception, the policy switches to
            // PreviousArchiveTimestampPolicy for all older ones.
            CadesPolicySpec policy = basePolicy.CurrentArchiveTimestampPolicy;
            // archive timestamps must be validated ordered by generation time descending (the most recent ones come first)
            foreach (CadesTimestamp arTimestamp in signerInfo.ArchiveTimestamps.OrderByDescending(x => x.GenTime))
            {
                try
                {
                    currentResult = validateArchiveTimestamp(signerInfo, arTimestamp, policy, crlStore, DateReference, baseValidationContext);
                    if (currentResult.IsValid)
                    {
                        // Each valid timestamp moves the date to its GenTime, so an older
                        // timestamp is checked at the time proven by the newer one. For example,
                        // timestamps at T3 > T2 > T1 are checked at the caller's date, then T3,
                        // then T2, and the result is T1.
                        DateReference = arTimestamp.GenTime;
                        results.AddPassedCheck(new ValidationItem(
                                ValidationItemTypes.Success,
                                currentResult,
                                Language.GetString(CultureKeys.FormatValidationMessage_ArchiveTimestampDate),
                                arTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                                arTimestamp.GenTime,
                                currentResult.HasWarnings ? Language.GetString(CultureKeys.WithWarnings) : string.Empty));
                    }
                    else
                    {
                        results.AddWarning(new ValidationItem(
                            ValidationItemTypes.InvalidArchiveTimestamp,
                            currentResult,
                            Language.GetString(CultureKeys.FormatValidationMessage_ArchiveTimestampDateFail),
                            arTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                            arTimestamp.GenTime));
                    }
                    policy = basePolicy.PreviousArchiveTimestampPolicy;
                }
                catch (Exception ex)
                {
                    // An exception, for example from a timestamp signer without a certificate,
                    // becomes a warning and is logged. The loop then continues with the policy
                    // unchanged.
                    results.AddWarning(new ValidationItem(
                        ValidationItemTypes.InvalidArchiveTimestamp,
                        Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateArchiveTimestamp)));
                    Logger.Warning(ex, Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateArchiveTimestamp));
                }
            }

            // If archive timestamps exist but none moved the date, an error makes the result
            // invalid. validateLayers then ignores the archive date and issues a warning.
            if (signerInfo.ArchiveTimestamps.Count > 0 && DateReference == dateReference)
            {
                results.AddError(new ValidationItem(
                        ValidationItemTypes.InvalidArchiveTimestamp,
                        Language.GetString(CultureKeys.NoValidArchiveTimestampFound)));
            }

            // Reports either the original date or the GenTime of the oldest timestamp in the valid
            // chain.
            usedDateReference = DateReference;

            return results;
        }

        /// <summary>
        /// Checks one archive timestamp: exactly one signer, the time-stamping extended key usage,
        /// and its imprint. It then validates the timestamp itself as a full signature, including
        /// its own timestamp layers.
        /// </summary>
        private ValidationResults validateArchiveTimestamp(CadesSignerInfo signerInfo, CadesTimestamp archiveTimestamp, CadesPolicySpec policy, IReferencedCrlStore crlStore, DateTimeOffset? dateReference, ValidationContext validationContext)
        {
            ValidationResults results = new ValidationResults();

            /* the archive timestamp must have only one signer */
            if (archiveTimestamp.Signers.Count != 1)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampWithMoreThanOneSigner));
                return results;
            }

            // A missing time-stamping key usage is recorded as an error, but the imprint and
            // signature checks still run.
            if ((archiveTimestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & Melsano.Pki.ExtendedKeyUsage.TimeStamping) != Melsano.Pki.ExtendedKeyUsage.TimeStamping)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.InvalidKeyUsage,
                    Language.GetString(CultureKeys.CertMissingKeyUsageForTimestamp)));
            }

            // new archive timestamp format (1.2.840.113549.1.9.16.2.48)
            if (!archiveTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(CadesEncoding.EncodeArchiveTimestampMessage(this, signerInfo, archiveTimestamp.GenTime)).ByteArraySequenceEqual(archiveTimestamp.TstInfo.MessageImprint.Value) &&
            // old archive timestamp format (1.2.840.113549.1.9.16.2.27)
                !archiveTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(CadesEncoding.EncodeArchiveTimestampMessage(this, signerInfo, archiveTimestamp.GenTime, true)).ByteArraySequenceEqual(archiveTimestamp.TstInfo.MessageImprint.Value))
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampMessageImprintMismatch));
                // An imprint mismatch stops here, so the timestamp's own signature is not
                // validated.
                return results;
            }

            results.AddPassedCheck(
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampMessageImprintValid),
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.ArchiveTimestamp)
            );

            // Recurses through ValidateSignature with the plain-policy overload, at the date
            // passed in by the caller.
            results.MergeWith(archiveTimestamp.ValidateSignature(archiveTimestamp.Signers.First(), policy, dateReference, crlStore, validationContext));

            return results;
        }

        /// <summary>
        /// Validates every CAdES-C timestamp and reports the earliest valid GenTime. For example,
        /// with valid timestamps at T5 and T4, the result is T4. It is null when none is valid.
        /// </summary>
        private ValidationResults validateCadesCTimestamps(
            CadesSignerInfo signerInfo,
            CadesPolicySpec policy,
            IReferencedCrlStore crlStore,
            DateTimeOffset? dateReference,
            ValidationContext validationContext,
            out DateTimeOffset? usedDateReference)
        {
            usedDateReference = null;

            ValidationResults results = new ValidationResults();

            foreach (CadesTimestamp cadesCTimestamp in signerInfo.CadesCTimestamps)
            {
                try
                {
                    ValidationResults currentResult = validateCadesCTimestamp(
                        signerInfo,
                        policy,
                        crlStore,
                        dateReference,
                        cadesCTimestamp,
                        validationContext);
                    if (currentResult.IsValid)
                    {
                        if (usedDateReference == null || cadesCTimestamp.GenTime < usedDateReference.Value)
                        {
                            usedDateReference = cadesCTimestamp.GenTime;
                        }
                        results.AddPassedCheck(new ValidationItem(
                                ValidationItemTypes.Success,
                                currentResult,
                                Language.GetString(CultureKeys.FormatValidationMessage_CadesCTimestampDate),
                                cadesCTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                                cadesCTimestamp.GenTime,
                                currentResult.HasWarnings ? Language.GetString(CultureKeys.WithWarnings) : string.Empty));
                    }
                    else
                    {
                        results.AddWarning(new ValidationItem(
                            ValidationItemTypes.InvalidReferencesTimestamp,
                            currentResult,
                            Language.GetString(CultureKeys.FormatValidationMessage_CadesCTimestampDateFail),
                            cadesCTimestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                            cadesCTimestamp.GenTime));
                    }
                }
                catch (Exception ex)
                {
                    results.AddWarning(new ValidationItem(
                        ValidationItemTypes.InvalidReferencesTimestamp,
                        Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateCadesCTimestamp)));
                    Logger.Warning(ex, Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateCadesCTimestamp));
                }
            }

            // An error is raised only when CAdES-C timestamps exist and none is valid. A signer
            // without any leaves the result empty and the date null.
            if (signerInfo.CadesCTimestamps.Count > 0 && usedDateReference == null)
            {
                results.AddError(new ValidationItem(
                        ValidationItemTypes.InvalidReferencesTimestamp,
                        Language.GetString(CultureKeys.NoValidCadesCTimestampFound)));
            }

            return results;
        }

        /// <summary>
        /// The imprint must hash the message built from the signer's signature value and unsigned
        /// attributes. The timestamp is then validated with the policy's CadesCTimestampPolicy.
        /// </summary>
        private ValidationResults validateCadesCTimestamp(CadesSignerInfo signerInfo, CadesPolicySpec policy, IReferencedCrlStore crlStore, DateTimeOffset? dateReference, CadesTimestamp cadesCTimestamp, ValidationContext validationContext)
        {
            ValidationResults results = new ValidationResults();

            /* the timestamp must have only one signer */
            if (cadesCTimestamp.Signers.Count != 1)
            {
                // The error message includes how many signers the timestamp actually has, which
                // can be zero.
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampWithMoreThanOneSigner,
                    Language.GetString(CultureKeys.CadesCTimestampMissingSignerInfo),
                    cadesCTimestamp.Signers.Count));
                return results;
            }

            if ((cadesCTimestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & Melsano.Pki.ExtendedKeyUsage.TimeStamping) != Melsano.Pki.ExtendedKeyUsage.TimeStamping)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.InvalidKeyUsage,
                    Language.GetString(CultureKeys.CertMissingKeyUsageForTimestamp)));
            }

            if (!cadesCTimestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(CadesEncoding.EncodeCadesCTimestampMessage(
                 signerInfo.SignatureValue, signerInfo.UnsignedAttributes)).ByteArraySequenceEqual(cadesCTimestamp.TstInfo.MessageImprint.Value))
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampMessageImprintMismatch));
                return results;
            }

            results.AddPassedCheck(
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampMessageImprintValid),
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.CadesCTimestamp)
            );

            results.MergeWith(cadesCTimestamp.ValidateSignature(cadesCTimestamp.Signers.First(), policy.CadesCTimestampPolicy, dateReference, crlStore, validationContext));

            return results;
        }

        /// <summary>
        /// Works the same way as the CAdES-C loop: the earliest valid GenTime wins, and if
        /// timestamps exist but none is valid, the result gets an error.
        /// </summary>
        private ValidationResults validateSignatureTimestamps(
            CadesSignerInfo signerInfo,
            CadesPolicySpec policy,
            IReferencedCrlStore crlStore,
            DateTimeOffset? dateReference,
            ValidationContext validationContext,
            out DateTimeOffset? usedDateReference)
        {
            usedDateReference = null;

            ValidationResults results = new ValidationResults();

            foreach (CadesTimestamp timestamp in signerInfo.SignatureTimeStamps)
            {
                try
                {
                    ValidationResults currentResult = validateSignatureTimestamp(
                        signerInfo,
                        policy,
                        crlStore,
                        dateReference,
                        validationContext,
                        timestamp);
                    if (currentResult.IsValid)
                    {
                        if (usedDateReference == null || timestamp.GenTime < usedDateReference.Value)
                        {
                            usedDateReference = timestamp.GenTime;
                        }
                        results.AddPassedCheck(new ValidationItem(
                                ValidationItemTypes.Success,
                                currentResult,
                                Language.GetString(CultureKeys.FormatValidationMessage_SignatureTimestampDate),
                                timestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                                timestamp.GenTime,
                                currentResult.HasWarnings ? Language.GetString(CultureKeys.WithWarnings) : string.Empty));
                    }
                    else
                    {
                        results.AddWarning(new ValidationItem(
                            ValidationItemTypes.InvalidSignatureTimestamp,
                            currentResult,
                            Language.GetString(CultureKeys.FormatValidationMessage_SignatureTimestampDateFail),
                            timestamp.Signers.First().SigningCertificate.SubjectDisplayName,
                            timestamp.GenTime));
                    }
                }
                catch (Exception ex)
                {
                    results.AddWarning(new ValidationItem(
                        ValidationItemTypes.InvalidSignatureTimestamp,
                        Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateSignatureTimestamp)));
                    Logger.Warning(ex, Language.GetString(CultureKeys.FormatValidationMessage_FailedToValidateSignatureTimestamp));
                }
            }

            if (signerInfo.SignatureTimeStamps.Count > 0 && usedDateReference == null)
            {
                results.AddError(new ValidationItem(
                        ValidationItemTypes.InvalidSignatureTimestamp,
                        Language.GetString(CultureKeys.NoValidSignatureTimestampFound)));
            }

            return results;
        }

        /// <summary>
        /// A signature timestamp's imprint covers the signer's raw signature-value octets, hashed
        /// with the algorithm named in the timestamp.
        /// </summary>
        private ValidationResults validateSignatureTimestamp(CadesSignerInfo signerInfo, CadesPolicySpec policy, IReferencedCrlStore crlStore, DateTimeOffset? dateReference, ValidationContext validationContext, CadesTimestamp timestamp)
        {
            ValidationResults results = new ValidationResults();

            /* the timestamp must have only one signer */
            if (timestamp.Signers.Count != 1)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampWithMoreThanOneSigner));
                return results;
            }

            if ((timestamp.Signers.First().SigningCertificate.ExtendedKeyUsage & Melsano.Pki.ExtendedKeyUsage.TimeStamping) != Melsano.Pki.ExtendedKeyUsage.TimeStamping)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.InvalidKeyUsage,
                    Language.GetString(CultureKeys.CertMissingKeyUsageForTimestamp)));
            }

            if (!timestamp.TstInfo.MessageImprint.Algorithm.ComputeHash(
                signerInfo.SignatureValue).ByteArraySequenceEqual(timestamp.TstInfo.MessageImprint.Value))
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.TimestampMessageImprintMismatch));
                return results;
            }

            results.AddPassedCheck(
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.TimestampMessageImprintValid),
                Language.GetString<CadesMessageKeys>(CadesMessageKeys.SignatureTimestamp)
            );

            // The timestamp is validated with the policy's SignatureTimestampPolicy, inside the
            // context that validateLayers built from the layered date.
            results.MergeWith(timestamp.ValidateSignature(timestamp.Signers.First(), policy.SignatureTimestampPolicy, dateReference, crlStore, validationContext));

            return results;
        }

        /// <summary>
        /// Compares complete certificate references with the certificate-values attribute. A signer
        /// without references gives an empty result, and the digest comparison runs only when
        /// certificate values exist.
        /// </summary>
        private ValidationResults validateCompleteCertReferences(CadesSignerInfo signerInfo, IReferencedCrlStore crlStore = null)
        {
            ValidationResults results = new ValidationResults();

            if (signerInfo.CompleteCertificateRefs.Count < 1)
            {
                return results;
            }

            // More than one complete-certificate-references attribute is an error, but the
            // comparison below still runs.
            if (signerInfo.UnsignedAttributes.FindAll(x => x.AttrType.Id == Oids.CompleteCerticateRefsAttribute).Count > 1)
            {
                results.AddError(new ValidationItem(
                    ValidationItemTypes.ForbiddenUnsignedAttributePresent,
                    Language.GetString(CultureKeys.MoreThanOneCompleteCertRefs)));
            }

            if (signerInfo.CertificateValues.Count > 0)
            {
                // The first reference's hash algorithm is used to hash every certificate value, so
                // all references are assumed to share it.
                var algorithm = signerInfo.CompleteCertificateRefs[0].HashAlgorithm;

                if (signerInfo.CompleteCertificateRefs.Count != signerInfo.CertificateValues.Count)
                {
                    results.AddWarning(new ValidationItem(
                        ValidationItemTypes.CompleteReferencesMismatch,
                        Language.GetString(CultureKeys.NumberOfCertRefsMismatch)));
                }

                var computedDigests = new List<byte[]>();
                foreach (var certValue in signerInfo.CertificateValues)
                {
                    computedDigests.Add(algorithm.ComputeHash(certValue.EncodedValue));
                }

                // Each reference must consume a distinct matching digest. For example, references
                // {A, A} against values {A, B} match the first A, remove it, and then fail on the
                // second A. The first unmatched reference adds a warning and ends the check.
                foreach (var certRef in signerInfo.CompleteCertificateRefs)
                {
                    var matchingDigest = computedDigests.FirstOrDefault(x => x.ByteArraySequenceEqual(certRef.HashValue));
                    if (matchingDigest == null)
                    {
                        results.AddWarning(new ValidationItem(
                            ValidationItemTypes.CompleteReferencesMismatch,
                            Language.GetString(CultureKeys.CertRefsMismatch)));
                        return results;
                    }
                    else
                    {
                        computedDigests.Remove(matchingDigest);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns an empty result when the signer has no complete certificate references.
        /// Otherwise it warns, rather than raising an error, when the revocation-references
        /// attribute appears more than once.
        /// </summary>
        private ValidationResults validateCompleteRevocationReferences(CadesSignerInfo signerInfo, IReferencedCrlStore crlStore)
        {
            ValidationResults results = new ValidationResults();

            if (signerInfo.CompleteCertificateRefs.Count < 1)
            {
                return results;
            }

            if (signerInfo.UnsignedAttributes.FindAll(x => x.AttrType.Id == Oids.CompleteRevocationRefsAttribute).Count > 1)
            {
                results.AddWarning(new ValidationItem(
                    ValidationItemTypes.ForbiddenUnsignedAttributePresent,
                    Language.GetString(CultureKeys.MoreThanOneCompleteRevocationRefs)));
            }

            return results;
        }

        /// <summary>
        /// The CRLs stored in the signed data.
        /// </summary>
        public List<Crl> Crls => lazyLoadedValue.GetValue(getCrls);

        /// <summary>
        /// Exposes the decoded signed data to other classes in the assembly.
        /// </summary>
        internal LazyLoadedSignedData SignedData => signedData;

        /// <summary>
        /// Decodes the CRLs set of the signed data each time it is called.
        /// </summary>
        private List<Crl> getCrls()
        {
            return CadesEncoding.DecodeCrlsSet(this.signedData.Crls);
        }
    }
}
