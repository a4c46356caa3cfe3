/*
 * Builds a CMS SignedData carrying CAdES attributes, either as a new signature over content or a
 * content digest, or as an extra signer added to an existing SignedData. Setters only store state
 * in fields. verifyParameters then resolves the certificate, policy and algorithms and runs a
 * quick offline validation. generateSignedAttributes or loadPrecomputedSignedAttributes fixes the
 * signed attributes, and computeSignature signs them (or checks a precomputed value) and adds
 * unsigned attributes around a full certificate validation. WriteSignature assembles the output,
 * which GetSignature caches. For two-step signing, GenerateToSignBytes returns the bytes to sign
 * externally, and SetPrecomputedSignature followed by ComputeSignature finishes the signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Cades
{
    /// <summary>
    /// Accumulates signing configuration in fields and produces one signer. Call the setters first,
    /// then GenerateToSignBytes or ComputeSignature, then GetSignature or WriteSignature. Many
    /// private methods read fields that only verifyParameters fills, such as policy, signatureAlg
    /// and dataDigestAlg.
    /// </summary>
    public class CadesSigner : IDisposable
    {
        /// <summary>
        /// Content to sign. It is always seekable because non-seekable input is buffered, so
        /// computeMessageDigest can rewind it to position 0. It is also handed to the encapsulated
        /// content and disposed in Dispose.
        /// </summary>
        private Stream dataToSign;
        /// <summary>
        /// SignedData being co-signed, or null for a new signature. Whether it is null chooses
        /// between the co-sign and new-signature branches in verifyParameters, WriteSignature and
        /// the attribute generators.
        /// </summary>
        private LazyLoadedSignedData signedData;
        /// <summary>
        /// ContentInfo parsed from the co-sign input; signedData is taken from it.
        /// </summary>
        private LazyLoadedContentInfo cmsSignedData;
        /// <summary>
        /// Encoded signed attributes supplied with a precomputed signature. When non-null,
        /// computeSignature decodes the attributes from these bytes instead of generating them.
        /// </summary>
        private byte[] preComputedToSignBytes;
        /// <summary>
        /// Externally computed signature value. When non-null, computeSignature verifies it against
        /// signingCert and does not use a private key.
        /// </summary>
        private byte[] signatureBytes;
        /// <summary>
        /// Certificate that identifies the signer. When null, verifyParameters copies it from
        /// signingCertWithKey, so an explicitly set certificate takes precedence.
        /// </summary>
        private PKCertificate signingCert;
        private PKCertificateWithKey signingCertWithKey;
        /// <summary>
        /// Attribute certificates collected by AddAttributeCertificate. When the list is non-empty,
        /// a signer attribute is added to the signed attributes.
        /// </summary>
        private List<AttributeCertificate> attributeCertificates;
        /// <summary>
        /// Consulted only when no explicit policy was set; verifyParameters then stores its result
        /// in policy.
        /// </summary>
        private ICadesPolicyMapper policyMapper;
        private CadesPolicySpec policy;
        /// <summary>
        /// Timestamp source. When finishSignature is true and none was set, verifyParameters falls
        /// back to PkiUtil.GlobalTimestampRequester.
        /// </summary>
        private ITimestampRequester tsRequester;
        /// <summary>
        /// Optional CRL store. It is handed to timestamp editors and the finisher, and it receives
        /// the CRLs used for the revocation references.
        /// </summary>
        private Stores.IReferencedCrlStore crlStore;
        /// <summary>
        /// Decides whether WriteSignature encapsulates the content. SetEncapsulatedContent writes
        /// it, the constructor defaults it to true, and SetDataDigestToSign forces it to false.
        /// </summary>
        private bool generateGenerationAttributes;
        /// <summary>
        /// Default true. When false, unsigned attributes, CRLs from validation, archive timestamps,
        /// timestamp-requester checks and the grace-period check are all skipped.
        /// </summary>
        private bool finishSignature;
        /// <summary>
        /// Content type for a new signature only; null means Data. A co-signature always reuses the
        /// existing encapsulated content type.
        /// </summary>
        private CmsContentType cmsContentType;
        private CommitmentType commitmentType;
        private string signingDescription;
        /// <summary>
        /// User hook for validation options. It runs on several separate options objects per
        /// signing (the check in verifyParameters, the quick validation and the full validation),
        /// so it may be invoked more than once.
        /// </summary>
        private Action<CertificateValidationOptions> configureCertificateValidation;
        /// <summary>
        /// Digest of the content. It is either given by SetDataDigestToSign or computed once by
        /// computeMessageDigest; once set, it is never recomputed.
        /// </summary>
        private byte[] dataDigestValue;
        /// <summary>
        /// Digest algorithm for the message digest, the signing certificate references and the
        /// timestamps. It is resolved in verifyParameters when it was not given with a digest.
        /// </summary>
        private DigestAlgorithm dataDigestAlg;
        /// <summary>
        /// Decoded or generated signed attributes; only the ASN.1 set below is written out.
        /// </summary>
        private List<BC.Asn1.Cms.Attribute> signedAttributes;
        /// <summary>
        /// DER set of signed attributes. Once non-null, both generateSignedAttributes and
        /// loadPrecomputedSignedAttributes return early, so the bytes signed stay identical across
        /// calls.
        /// </summary>
        private BC.Asn1.Asn1Set signedAttributesAsn1;
        /// <summary>
        /// Unsigned attributes in the order they were generated. computeSignature recreates this
        /// list on every call.
        /// </summary>
        private List<BC.Asn1.Cms.Attribute> unsignedAttributes;
        /// <summary>
        /// Signature algorithm resolved in verifyParameters: the policy's first algorithm, or else
        /// the certificate's own.
        /// </summary>
        private SignatureAlgorithm signatureAlg;
        /// <summary>
        /// Final signature value written into the SignerInfo, either freshly signed or copied from
        /// signatureBytes.
        /// </summary>
        private byte[] signatureValue;
        /// <summary>
        /// Encoded output. Once set, GetSignature and WriteSignature return it unchanged, so later
        /// setter calls no longer affect the output.
        /// </summary>
        private byte[] cachedSignature;
        /// <summary>
        /// True after SetDataDigestToSign, meaning only a digest of the content is known;
        /// SetDataToSign sets it back to false.
        /// </summary>
        private bool constructorToCoSignSignature;

        /// <summary>
        /// Checks the CAdES license before anything else. Encapsulation and finishing default to
        /// on, with an empty warning list and no attribute certificates.
        /// </summary>
        public CadesSigner()
        {
            Util.Licensing.LicenseManager.Check(Util.Licensing.Features.Cades);

            this.Warnings = new List<string>();
            this.finishSignature = true;
            this.generateGenerationAttributes = true;
            this.cachedSignature = null;

            this.attributeCertificates = new List<AttributeCertificate>();
        }

        /// <summary>
        /// Gets warnings generated during signing.
        /// </summary>
        public List<string> Warnings { get; private set; }

        /// <summary>
        /// Gets the validation results of the signing certificate. It is available after a call to CadesSigner.ComputeSignature().
        /// </summary>
        public ValidationResults ValidationResults { get; private set; }

        /// <summary>
        /// Sets the content and its digest value before any calls to ComputeSignature() and GetSignature().
        /// </summary>
        /// <param name="digestAlgorithm">the digest digest method for the content.</param>
        /// <param name="digestValue">the digest value of the content.</param>
        public void SetDataDigestToSign(DigestAlgorithm digestAlgorithm, byte[] digestValue)
        {
            // Both arguments are required; a null for either one throws without naming the
            // parameter.
            if (digestAlgorithm == null || digestValue == null)
            {
                throw new ArgumentNullException();
            }

            // check that the digest has the expected length for the informed hash algorithm
            digestAlgorithm.CheckLength(digestValue);

            // Storing the digest makes computeMessageDigest return early, so no content is ever
            // hashed in this mode.
            this.dataDigestValue = digestValue;
            this.dataDigestAlg = digestAlgorithm;

            // Without the content it cannot be encapsulated, so encapsulation is switched off.
            // Calling SetEncapsulatedContent(true) afterwards makes verifyParameters throw.
            this.generateGenerationAttributes = false;
            this.constructorToCoSignSignature = true;
        }

        /// <summary>
        /// Sets the content to be signed before any calls to ComputeSignature() and GetSignature().
        /// </summary>
        /// <remarks>
        /// If the stream is not seekable, the whole stream is read into a byte[].
        /// </remarks>
        /// <param name="stream">The bytes to be signed.</param>
        public void SetDataToSign(Stream stream)
        {
            // Buffers non-seekable input so the stream can be rewound later: computeMessageDigest
            // resets Position to 0 before hashing it.
            if (!stream.CanSeek)
            {
                stream = new MemoryStream(InternalUtil.ReadStreamToEnd(stream));
            }
            this.dataToSign = stream;
            // Content is now available, so verifyParameters no longer treats this signer as
            // digest-only.
            this.constructorToCoSignSignature = false;
        }

        /// <summary>
        /// Sets the content to be signed before any calls to ComputeSignature() and GetSignature().
        /// </summary>
        /// <param name="data">The bytes to be signed.</param>
        public void SetDataToSign(byte[] data)
        {
            // A MemoryStream over the array is seekable, so it is stored without copying the
            // stream contents.
            SetDataToSign(new MemoryStream(data));
        }

        /// <summary>
        /// Sets the signed data stream (SignedData) to be co-signed.
        /// </summary>
        /// <remarks>
        /// If the stream is not seekable, the whole stream is read into a byte[].
        /// </remarks>
        /// <param name="stream">a stream containing the SignedData to be co-signed.</param>
        /// <returns>true if the content of the SignedData is encapsulated, false if it is detached.</returns>
        public bool SetSignatureToCoSign(Stream stream)
        {
            // Non-seekable input is buffered into memory before being parsed, as in SetDataToSign.
            if (!stream.CanSeek)
            {
                stream = new MemoryStream(InternalUtil.ReadStreamToEnd(stream));
            }
            // Any parse failure is rethrown as InvalidCadesSignatureException, with the original
            // exception as the inner one.
            try
            {
                this.cmsSignedData = new LazyLoadedContentInfo(stream);
                this.signedData = this.cmsSignedData.GetSignedData();
            }
            catch (Exception ex)
            {
                throw new InvalidCadesSignatureException(Language.Tag("ex.InvalidSignatureFormat"), ex);
            }
            // A null Content means detached content. Co-signing then needs SetDataToSign, or
            // verifyParameters throws.
            return this.signedData.EncapsulatedContentInfo.Content != null;
        }

        /// <summary>
        /// Sets the signed data (SignedData) to be co-signed.
        /// </summary>
        /// <param name="signature">The signed data to be co-signed.</param>
        /// <returns>true if the content of the SignedData is encapsulated, false if it is detached.</returns>
        public bool SetSignatureToCoSign(byte[] signature)
        {
            // Wraps the array in a seekable MemoryStream and parses it like a stream.
            return SetSignatureToCoSign(new MemoryStream(signature));
        }

        /// <summary>
        /// Sets the commitment type of the signed data object.
        /// </summary>
        public void SetCommitmentType(CommitmentType commitmentType)
        {
            this.commitmentType = commitmentType;
        }

        /// <summary>
        /// Sets the signing description of the signed data object.
        /// </summary>
        public void SetSigningDescription(string description)
        {
            this.signingDescription = description;
        }

        /// <summary>
        /// Sets the content type of the signed data object.
        /// </summary>
        public void SetContentType(CmsContentType contentType)
        {
            // Used only for a new signature; generateContentTypeAttribute and WriteSignature take
            // the co-sign content type from the existing SignedData.
            this.cmsContentType = contentType;
        }

        /// <summary>
        /// Sets if the content of the signed data object should be encapsulated.
        /// </summary>
        public void SetEncapsulatedContent(bool includeEncapsulatedContent)
        {
            // Turning this on after SetDataDigestToSign makes verifyParameters throw, because only
            // the digest of the content is known.
            this.generateGenerationAttributes = includeEncapsulatedContent;
        }

        /// <summary>
        /// Sets a precomputed signature for the document digest, to finish a signing that was not completed.
        /// This method assumes that the content to be signed has been defined before with SetDataDigestToSign() or SetDataToSign().
        /// </summary>
        /// <param name="signature">The precomputed signature.</param>
        public void SetPrecomputedSignature(byte[] signature)
        {
            // With null toSignBytes, the signed attributes are regenerated or reused from
            // GenerateToSignBytes on this same instance.
            SetPrecomputedSignature(signature, null);
        }

        /// <summary>
        /// Sets a precomputed signature for a content.
        /// This method assumes that the content to be signed has been defined before with SetDataToSign().
        /// </summary>
        /// <param name="signature">The precomputed signature.</param>
        /// <param name="toSignBytes">The original bytes used to generate the signature.</param>
        public void SetPrecomputedSignature(byte[] signature, byte[] toSignBytes)
        {
            // When toSignBytes is null, computeSignature reuses the signed attributes cached by
            // GenerateToSignBytes, or else generates them again, and they must encode exactly as
            // they did when the signature was made, or the verification check there fails.
            this.preComputedToSignBytes = toSignBytes;
            // A non-null value makes computeSignature verify it against signingCert instead of
            // signing with a private key.
            this.signatureBytes = signature;
            // When toSignBytes is given, drops any cached signed attributes so that
            // computeSignature decodes them from toSignBytes.
            if (toSignBytes != null)
            {
                this.signedAttributesAsn1 = null;
            }
        }

        /// <summary>
        /// Sets the signing certificate with associated private key.
        /// </summary>
        public void SetSigningCertificate(PKCertificateWithKey certWithKey)
        {
            // verifyParameters derives signingCert from this only when no plain certificate was
            // set.
            this.signingCertWithKey = certWithKey;
        }

        /// <summary>
        /// Sets the signing certificate to use when a precomputed signature is used.
        /// </summary>
        public void SetSigningCertificate(PKCertificate certificate)
        {
            // A plain certificate set here wins over the one inside a PKCertificateWithKey.
            this.signingCert = certificate;
        }

        /// <summary>
        /// Add an attribute certificate to the signer certificate attribute (that conveys roles and authorities)
        /// </summary>
        /// <param name="attributeCertificate">The attribute certificate</param>
        public void AddAttributeCertificate(AttributeCertificate attributeCertificate)
        {
            // Attribute certificates accumulate; nothing here removes or deduplicates them.
            this.attributeCertificates.Add(attributeCertificate);
        }

        /// <summary>
        /// Add a list of attribute certificates to the signer certificate attribute (that conveys roles and authorities)
        /// </summary>
        /// <param name="attributeCertificate">The attribute certificate</param>
        public void AddAttributeCertificate(IEnumerable<AttributeCertificate> attributeCertificate)
        {
            // Appends all items in order; repeated calls keep adding to the same list.
            this.attributeCertificates.AddRange(attributeCertificate);
        }

        /// <summary>
        /// Sets the CAdES policy to use.
        /// </summary>
        public void SetPolicy(CadesPolicySpec policy)
        {
            // An explicit policy takes precedence over any policy mapper.
            this.policy = policy;
        }

        /// <summary>
        /// Sets a policy mapper to obtain a policy from the signing certificate.
        /// </summary>
        public void SetPolicy(ICadesPolicyMapper policyMapper)
        {
            // The mapper is asked for a policy only in verifyParameters, and only when no explicit
            // policy is set.
            this.policyMapper = policyMapper;
        }

        /// <summary>
        /// Sets the timestamp requester to use when timestamping is required by the configured policy.
        /// </summary>
        public void SetTimestampRequester(ITimestampRequester tsRequester)
        {
            // If none is set, verifyParameters falls back to the global requester when finishing.
            this.tsRequester = tsRequester;
        }

        /// <summary>
        /// Sets a CRL store with additional CRLs to help validation. Optional.
        /// </summary>
        public void SetCrlStore(Stores.IReferencedCrlStore crlStore)
        {
            // The store also receives the CRLs behind the complete-revocation-references
            // attribute.
            this.crlStore = crlStore;
        }

        /// <summary>
        /// Sets if the signature process should be completed when opening the signature for finishing. Default is true.
        /// </summary>
        public void SetFinishSignature(bool finishSignature)
        {
            // Pass false to produce a signature that can be completed later, for example via
            // GetSignatureFinisher.
            this.finishSignature = finishSignature;
        }

        /// <summary>
        /// Sets a delegate that can configure the certificate validation used when validating the signing certificate.
        /// </summary>
        public void SetCertificateValidationConfigurator(Action<CertificateValidationOptions> configureCertificateValidation)
        {
            // The delegate must tolerate being invoked several times on fresh options objects.
            this.configureCertificateValidation = configureCertificateValidation;
        }

        /// <summary>
        /// Generates de bytes that should be signed.
        /// </summary>
        /// <param name="signatureAlg">The signature algorithm to use.</param>
        /// <returns>The bytes that should be signed.</returns>
        public byte[] GenerateToSignBytes(out SignatureAlgorithm signatureAlg)
        {
            // Passes false, so neither a private key nor signature bytes are required yet. The
            // certificate is still checked by the quick offline validation.
            verifyParameters(false);

            // The attributes are cached in signedAttributesAsn1, so a later ComputeSignature on
            // this instance reuses them, including the same signing time.
            generateSignedAttributes();

            signatureAlg = this.signatureAlg;

            // These DER bytes of the signed-attribute set, not the content itself, are what must
            // be signed; the message-digest attribute binds the content.
            return this.signedAttributesAsn1.GetEncoded();
        }

        /// <summary>
        /// Builds the signed attributes once. Later calls return early, so the encoding stays
        /// identical between GenerateToSignBytes and ComputeSignature.
        /// </summary>
        private void generateSignedAttributes()
        {
            if (this.signedAttributesAsn1 != null)
            {
                return;
            }

            this.signedAttributes = new List<BC.Asn1.Cms.Attribute>();

            // content-type
            this.signedAttributes.Add(generateContentTypeAttribute());

            // message-digest
            this.signedAttributes.Add(generateMessageDigestAttribute());

            // signing-certificate or signing-certificate-v2
            if (this.policy.AttributeGeneration.IncludeSigningCertificateAttribute)
            {
                this.signedAttributes.Add(generateSigningCertificateAttribute());
            }

            // signature-policy-identifier
            if (this.policy.AttributeGeneration.IncludeSignaturePolicyIdentifier)
            {
                this.signedAttributes.Add(generateSignaturePolicyIdentifierAttribute());
            }

            // signing-time
            if (this.policy.AttributeGeneration.IncludeSigningTime)
            {
                this.signedAttributes.Add(generateSigningTimeAttribute());
            }

            // AttrCertificateV2
            if (this.attributeCertificates.ListAny())
            {
                this.signedAttributes.Add(generateSignerAttribute());
            }

            // commitment-type-indication
            if (this.commitmentType != null)
            {
                this.signedAttributes.Add(CadesEncoding.EncodeCommitmentTypeAttribute(this.commitmentType));
            }

            // signing-description
            if (!string.IsNullOrEmpty(this.signingDescription))
            {
                this.signedAttributes.Add(CadesEncoding.EncodeSigningDescriptionAttribute(this.signingDescription));
            }

            // The encoded set is what gets signed and later written into the SignerInfo.
            this.signedAttributesAsn1 = new BC.Asn1.DerSet(this.signedAttributes.ToArray());
        }

        /// <summary>
        /// Uses the caller's signed attributes instead of generating them. It checks only that the
        /// required attribute types are present, not their values, and throws on the first one
        /// missing.
        /// </summary>
        private void loadPrecomputedSignedAttributes()
        {
            if (this.signedAttributesAsn1 != null)
            {
                return;
            }

            // process the precomputed signed attributes

            this.signedAttributesAsn1 = BC.Asn1.Asn1Set.GetInstance(InternalUtil.ToAsn1Object(this.preComputedToSignBytes));
            // The decoded list serves only the presence checks below; the set itself is what is
            // signed and written.
            this.signedAttributes = CadesEncoding.DecodeAttributeSet(this.signedAttributesAsn1);

            // check that they're well-formed (i.e., allow validation) according to the policy
            if (!this.signedAttributes.Exists(at => at.AttrType.Id == Oids.ContentTypeAttribute))
            {
                // Content type and message digest are required regardless of the policy.
                throw new Exception(Language.Tag("ex.NoContentType"));
            }
            if (!this.signedAttributes.Exists(at => at.AttrType.Id == Oids.MessageDigestAttribute))
            {
                throw new Exception(Language.Tag("ex.NoMessageDigest"));
            }
            if (this.policy.AttributeGeneration.IncludeSigningCertificateAttribute)
            {
                // Either signing-certificate or signing-certificate-v2 satisfies the policy.
                if (!this.signedAttributes.Exists(at => at.AttrType.Id == Oids.SigningCertificateAttribute || at.AttrType.Id == Oids.SigningCertificateV2Attribute))
                {
                    throw new Exception(Language.Tag("ex.NoSigningCert"));
                }
            }
            if (this.policy.AttributeGeneration.IncludeSignaturePolicyIdentifier)
            {
                if (!this.signedAttributes.Exists(at => at.AttrType.Id == Oids.SignaturePolicyIdentifierAttribute))
                {
                    throw new Exception(Language.Tag("ex.NoSignaturePolicyIdentifier"));
                }
            }
            if (this.policy.AttributeGeneration.IncludeSigningTime)
            {
                if (!this.signedAttributes.Exists(at => at.AttrType.Id == Oids.SigningTimeAttribute))
                {
                    throw new Exception(Language.Tag("ex.NoSigningTime"));
                }
            }
        }

        /// <summary>
        /// Only the signature timestamp is added before validation; it needs signatureValue but not
        /// the validation results.
        /// </summary>
        private void generateUnsignedAttributesBeforeValidation()
        {
            // SignatureTimestamp is a requirement level, so a Should-level failure becomes a
            // warning rather than an exception.
            generateUnsignedAttribute(Language.Tag("um.SigTst"), this.policy.AttributeGeneration.SignatureTimestamp, this.generateSignatureTimestampAttribute);
        }

        /// <summary>
        /// These attributes read ValidationResults, so they must run after the full validation. The
        /// CAdES-C timestamp comes last because it covers the signature value plus the unsigned
        /// attributes added before it.
        /// </summary>
        private void generateUnsignedAttributesAfterValidation()
        {
            // The bool flags map to Must, so any failure among these four attributes throws.
            generateUnsignedAttribute(Language.Tag("um.RefOnlyCompleteCertRefs"), this.policy.AttributeGeneration.IncludeCompleteCertificateReferences, this.generateCompleteCertificationReferencesAttribute);
            generateUnsignedAttribute(Language.Tag("um.RefOnlyCompleteRevRefs"), this.policy.AttributeGeneration.IncludeCompleteRevocationReferences, this.generateCompleteRevocationReferencesAttribute);
            generateUnsignedAttribute(Language.Tag("um.RefOnlyCertVal"), this.policy.AttributeGeneration.IncludeCertificateValues, this.generateCertificateValuesAttribute);
            generateUnsignedAttribute(Language.Tag("um.RefOnlyRevVal"), this.policy.AttributeGeneration.IncludeRevocationValues, this.generateRevocationValuesAttribute);
            generateUnsignedAttribute(Language.Tag("um.SigTstV2"), this.policy.AttributeGeneration.CadesCTimeStamp, this.generateCadesCTimestampAttribute);

            // archive-time-stamp-v3
            if (this.policy.AttributeGeneration.ArchiveTimestamp == GenerationRequirementLevels.Must && this.finishSignature)
            {
                // Serialises the signature built so far and reopens it, so the editor can work on
                // a complete CMS structure.
                using (MemoryStream tempStream = new MemoryStream())
                {
                    this.WriteSignature(tempStream);

                    try
                    {
                        CadesSignature cadesSignature = CadesSignature.Open(tempStream.ToArray());
                        // With detached content, the archive timestamp needs the external data to
                        // hash the content.
                        if (!this.generateGenerationAttributes)
                        {
                            cadesSignature.SetExternalData(this.dataToSign);
                        }

                        CadesSignatureEditor editor = CadesSignatureEditor.Open(cadesSignature);
                        // Timestamps the last SignerInfo of the reopened signature, using the
                        // policy's current archive timestamp policy.
                        editor.AddArchiveTimestamp(editor.Signature.Signers.Last<CadesSignerInfo>(), this.tsRequester, this.policy.CurrentArchiveTimestampPolicy);
                        // Stores the edited signature so that GetSignature and WriteSignature
                        // return this version instead of rebuilding without the archive timestamp.
                        this.cachedSignature = editor.GetSignatureEncoded();
                    }
                    catch (Exception ex)
                    {
                        // Logs and rethrows the original exception, so the signing fails.
                        Logger.Error(ex, Language.Tag("log.UnableToGenerateArchiveTs"));
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Maps true to Must, so failures throw; false skips the attribute and returns null.
        /// </summary>
        private BC.Asn1.Cms.Attribute generateUnsignedAttribute(string name, bool include, Func<BC.Asn1.Cms.Attribute> generateFn)
        {
            if (include)
            {
                return generateUnsignedAttribute(name, GenerationRequirementLevels.Must, generateFn);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// No skips the attribute. A Must failure throws, rethrowing a TimestampException as-is and
        /// wrapping any other error with the attribute name. Any other level logs the failure, adds
        /// a warning and returns null.
        /// </summary>
        private BC.Asn1.Cms.Attribute generateUnsignedAttribute(string name, GenerationRequirementLevels level, Func<BC.Asn1.Cms.Attribute> generateFn)
        {
            if (level == GenerationRequirementLevels.No)
            {
                return null;
            }

            try
            {
                BC.Asn1.Cms.Attribute attr = generateFn();
                // Appending here fixes the order in which the unsigned attributes are written and
                // timestamped.
                this.unsignedAttributes.Add(attr);
                return attr;
            }
            catch (Exception ex)
            {
                if (level == GenerationRequirementLevels.Must)
                {
                    if (ex is TimestampException)
                    {
                        throw;
                    }
                    throw new Exception(string.Format(Language.Tag("ex.CouldNotAddMustAttribute"), name), ex);
                }
                else
                {
                    Logger.Warning(Language.Tag("log.CouldNotAddShouldUAttr"), name);
                    this.Warnings.Add(Language.GetString(CadesMessageKeys.CouldNotAddUAttr, name));

                    return null;
                }
            }
        }

        /// <summary>
        /// Generates the signature value, using the signing certificate and defined attributes.
        /// This methods invokes CadesSigner::GenerateToSignBytes() automatically, unless the signature value was set using a Set*Signature method.
        /// </summary>
        public void ComputeSignature()
        {
            // The public path always verifies a precomputed signature against the certificate
            // before using it.
            this.computeSignature(false);
        }

        /// <summary>
        /// Passing true skips the check of a precomputed signature against the certificate; fresh
        /// signatures are still checked after signing.
        /// </summary>
        internal void ComputeSignature(bool skipPrevalidation)
        {
            this.computeSignature(skipPrevalidation);
        }

        /// <summary>
        /// Resolves parameters and fixes the signed attributes, then obtains and checks the
        /// signature value, adds the unsigned attributes and validates the certificate. A
        /// precomputed signature without toSignBytes relies on the attributes cached by
        /// GenerateToSignBytes on this same instance.
        /// </summary>
        private void computeSignature(bool prevalidateCert)
        {
            // Passes true, so the method throws when neither a key nor a precomputed signature is
            // available, and the grace-period rule applies.
            verifyParameters(true);

            // Caller-supplied toSignBytes take priority; otherwise attributes are generated or
            // reused from the cache.
            if (this.preComputedToSignBytes == null)
            {
                generateSignedAttributes();
            }
            else
            {
                loadPrecomputedSignedAttributes();
            }

            // The encoded signed attributes are the exact bytes that are signed or verified below.
            byte[] toSignBytes = this.signedAttributesAsn1.GetEncoded();

            if (this.signatureBytes == null)
            {
                // Signs with the private key using the digest of the signature algorithm.
                this.signatureValue = this.signingCertWithKey.SignData(this.signatureAlg.DigestAlgorithm, toSignBytes);

                // Re-verifies with the certificate's public key, so a key that does not match the
                // certificate, or an unsuitable algorithm, fails here rather than producing a
                // signature that cannot be verified.
                if (!this.signingCert.GetSignatureCsp(this.signatureAlg).VerifyData(toSignBytes, this.signatureValue))
                {
                    throw new Exception(Language.Tag("ex.InvalidSigWithKeyPairAndAlg"));
                }
            }
            else
            {
                if (!prevalidateCert)
                {
                    // validate signature

                    if (!this.signingCert.GetSignatureCsp(this.signatureAlg).VerifyData(toSignBytes, this.signatureBytes))
                    {
                        // The message says whether the signed attributes came from caller bytes or
                        // were generated here.
                        throw new Exception(preComputedToSignBytes == null ? Language.Tag("ex.InvalidSigWithCertAndAlg") : Language.Tag("ex.InvalidSigWithPreComputedAndCertAndAlg"));
                    }
                }

                // The precomputed value is used as the signature value without change.
                this.signatureValue = this.signatureBytes;
            }

            // Recreated on every call, so repeated calls do not accumulate unsigned attributes.
            this.unsignedAttributes = new List<BC.Asn1.Cms.Attribute>();

            if (this.finishSignature)
            {
                generateUnsignedAttributesBeforeValidation();
            }

            // build certificate validation options

            var options = new CertificateValidationOptions(policy) { ValidationLevels = this.policy.ValidationLevels };

            // if the user provided a custom validation configurator, let it configure the options
            this.configureCertificateValidation?.Invoke(options);

            // --> perform validation
            this.ValidationResults = this.signingCert.Validate(options);

            // This full validation replaces the quick result from verifyParameters, and the
            // after-validation attributes and CRL sets read it. An invalid result throws before
            // any of them are added.
            if (!this.ValidationResults.IsValid)
            {
                throw new ValidationException(this.ValidationResults);
            }

            // Runs only when finishing, after the certificate has passed validation.
            if (this.finishSignature)
            {
                generateUnsignedAttributesAfterValidation();
            }
        }

        /// <summary>
        /// Gets the generated signature.
        /// </summary>
        /// <returns>The signature (CMS/PKCS7).</returns>
        public byte[] GetSignature()
        {
            // Returns the same array instance each time once it is built, including the
            // archive-timestamped version.
            if (this.cachedSignature != null)
            {
                return this.cachedSignature;
            }

            using (MemoryStream outMs = new MemoryStream())
            {
                // Built only once; later changes to the configuration do not alter the cached
                // bytes.
                this.WriteSignature(outMs);

                this.cachedSignature = outMs.ToArray();

                return this.cachedSignature;
            }
        }

        /// <summary>
        /// Writes the generated signature to a stream.
        /// </summary>
        /// <param name="stream">The stream to write the signature to.</param>
        public void WriteSignature(Stream stream)
        {
            // A cached signature, such as one produced by the archive timestamp, is written out
            // verbatim.
            if (this.cachedSignature != null)
            {
                stream.Write(this.cachedSignature, 0, this.cachedSignature.Length);
                return;
            }

            // The signer is identified by the certificate's issuer name and serial number.
            BC.Asn1.Cms.SignerIdentifier sid = new BC.Asn1.Cms.SignerIdentifier(new BC.Asn1.Cms.IssuerAndSerialNumber(this.signingCert.IssuerName.Asn1Object, Extensions.ToBCBigInteger(this.signingCert.SerialNumber)));

            // The SignerInfo's digest algorithm is dataDigestAlg, while the SignedData digest set
            // below uses the digest of signatureAlg, so the two can differ.
            BC.Asn1.X509.AlgorithmIdentifier digAlgIdent = dataDigestAlg.GetAsn1();
            BC.Asn1.Asn1Set signedAttrs = this.signedAttributesAsn1;
            BC.Asn1.X509.AlgorithmIdentifier sigAlgIdent = this.signatureAlg.GetAsn1();
            BC.Asn1.Asn1OctetString sigValue = new BC.Asn1.DerOctetString(this.signatureValue);
            // The unsigned-attribute set is omitted entirely when it is empty.
            BC.Asn1.Asn1Set unsignedAttrs = this.unsignedAttributes.Count > 0 ? new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(this.unsignedAttributes.ToArray())) : null;
            BC.Asn1.Cms.SignerInfo si = new BC.Asn1.Cms.SignerInfo(sid, digAlgIdent, signedAttrs, sigAlgIdent, sigValue, unsignedAttrs);

            BC.Asn1.Asn1Set signedDataDigAlgs = null;
            BC.Asn1.Asn1Set certificatesAsn1 = null;
            BC.Asn1.Asn1Set asn1Crls = null;
            BC.Asn1.Asn1Set signerInfosAsn1 = null;
            var ct = CmsContentType.Data;

            // Co-signing merges the new signer, digest algorithm, certificates and CRLs into the
            // existing sets and keeps the existing content type.
            if (this.signedData != null)
            {
                // co-signing

                signedDataDigAlgs = CadesEncoding.MergeDigestAlgorithmsSet(this.signedData.DigestAlgorithms, this.signatureAlg.DigestAlgorithm);
                certificatesAsn1 = this.signedData.Certificates;

                // InclusionLevel.No keeps only the certificates already present in the SignedData.
                if (this.policy.AttributeGeneration.IncludeCertificatesInSignedData == InclusionLevel.SigningCertificateOnly)
                {
                    certificatesAsn1 = CadesEncoding.MergeCertificatesSet(certificatesAsn1, new List<PKCertificate> { this.signingCert });
                }
                else if (this.policy.AttributeGeneration.IncludeCertificatesInSignedData == InclusionLevel.WholeChain)
                {
                    certificatesAsn1 = CadesEncoding.MergeCertificatesSet(certificatesAsn1, this.signingCert.GetCertificateChain());
                }

                if (this.finishSignature)
                {
                    // When finishSignature is false, only the CRLs already in the SignedData being
                    // co-signed are written.
                    asn1Crls = this.policy.AttributeGeneration.IncludeCrlsInSignedData ? CadesEncoding.MergeCrlsSet(this.signedData.Crls, this.ValidationResults.GetAllUsedCrls()) : this.signedData.Crls;
                }
                else
                {
                    asn1Crls = this.signedData.Crls;
                }

                // The existing SignerInfos are kept and the new one is merged in.
                signerInfosAsn1 = CadesEncoding.MergeSignerInfoSet(this.signedData.SignerInfos, si);

                // Keeps the original eContentType, which is the same type
                // generateContentTypeAttribute put into the signed attributes.
                ct = this.signedData.EncapsulatedContentInfo.ContentType;
            }
            else
            {
                // new signature

                signedDataDigAlgs = new BC.Asn1.BerSet(new BC.Asn1.Asn1EncodableVector(this.signatureAlg.DigestAlgorithm.GetAsn1()));

                var certs = new List<PKCertificate>();
                if (this.policy.AttributeGeneration.IncludeCertificatesInSignedData == InclusionLevel.SigningCertificateOnly)
                {
                    certs.Add(this.signingCert);
                }
                else if (this.policy.AttributeGeneration.IncludeCertificatesInSignedData == InclusionLevel.WholeChain)
                {
                    certs.AddRange(this.signingCert.GetCertificateChain());
                }
                // When no certificates are to be included, the certificates field is left out.
                if (certs.Count > 0)
                {
                    certificatesAsn1 = CadesEncoding.EncodeCertificateSet(certs);
                }

                // When not finishing, no CRLs are written for a new signature.
                if (this.finishSignature)
                {
                    asn1Crls = this.policy.AttributeGeneration.IncludeCrlsInSignedData ? CadesEncoding.EncodeCrlSet(this.ValidationResults.GetAllUsedCrls()) : null;
                }

                BC.Asn1.Asn1EncodableVector signerInfos = new BC.Asn1.Asn1EncodableVector(si);
                signerInfosAsn1 = new BC.Asn1.BerSet(signerInfos);

                // Null falls back to Data, matching generateContentTypeAttribute.
                ct = this.cmsContentType;
                if (ct == null)
                {
                    ct = CmsContentType.Data;
                }
            }
            
            BC.Asn1.Asn1Encodable encapsulatedContent = null;
            // When encapsulation is off, the content stays null and the signature is detached.
            if (this.generateGenerationAttributes)
            {
                if (this.dataToSign != null)
                {
                    // Own content is wrapped through the stored stream; co-signing without new
                    // content reuses the existing encapsulated content.
                    encapsulatedContent = new StreamBackedDerOctetString(this.dataToSign);
                }
                else
                {
                    encapsulatedContent = this.signedData.EncapsulatedContentInfo.Content;
                }
            }

            // The eContentType is set even for detached content.
            BC.Asn1.Cms.ContentInfo encapContentInfo = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(ct.Oid), encapsulatedContent);
            BC.Asn1.Cms.SignedData signedDataAsn1 = new BC.Asn1.Cms.SignedData(signedDataDigAlgs, encapContentInfo, certificatesAsn1, asn1Crls, signerInfosAsn1);
            // Wraps the SignedData in an outer ContentInfo of type SignedData and writes it to the
            // stream in DER form.
            BC.Asn1.Cms.ContentInfo ci = new BC.Asn1.Cms.ContentInfo(new BC.Asn1.DerObjectIdentifier(CmsContentType.SignedData.Oid), signedDataAsn1);

            ci.ToAsn1Object().EncodeTo(stream, BC.Asn1.Asn1Encodable.Der);
        }
        
        /// <summary>
        /// Returns a signature finisher that can be used to add data to the current signature outside of the .NET execution context.
        /// </summary>
        public CadesSignatureFinisher GetSignatureFinisher()
        {
            // Builds on GetSignature, which caches the bytes, and passes on the policy, timestamp
            // requester and CRL store.
            var finisher = new CadesSignatureFinisher(CadesSignature.Open(this.GetSignature()));
            finisher.SetPolicy(this.policy);
            finisher.SetTimestampRequester(this.tsRequester);
            finisher.SetCrlStore(this.crlStore);
            return finisher;
        }

        /// <summary>
        /// Public entry point for the same checks. It also fills in the certificate, policy and
        /// algorithms as a side effect.
        /// </summary>
        public void VerifyParameters(bool computingSignature = false)
        {
            verifyParameters(computingSignature);
        }

        /// <summary>
        /// Validates the configuration and resolves signingCert, policy, dataDigestAlg,
        /// signatureAlg and tsRequester into fields. It ends with a quick offline certificate
        /// validation whose result is stored in ValidationResults. Many paths throw
        /// InvalidOperationException.
        /// </summary>
        private void verifyParameters(bool computingSignature)
        {
            Util.Licensing.LicenseManager.Check(Util.Licensing.Features.Cades);

            // At least one form of the signing certificate is required.
            if (this.signingCert == null && this.signingCertWithKey == null)
            {
                throw new InvalidOperationException(Language.Tag("ex.NoSigningCert"));
            }

            if (this.signingCert == null)
            {
                this.signingCert = this.signingCertWithKey.Certificate;
            }

            // Without content or a digest, a co-sign target with encapsulated content is required.
            // For example, co-signing a detached signature without SetDataToSign throws
            // DataToSignNotDefined.
            if (this.dataToSign == null && !this.constructorToCoSignSignature)
            {
                if (this.signedData == null)
                {
                    throw new InvalidOperationException(Language.Tag("ex.NoContentOrSignature"));
                }
                else if (this.signedData.EncapsulatedContentInfo.Content == null)
                {
                    throw new InvalidOperationException(Language.Tag("ex.DataToSignNotDefined"));
                }
            }

            if (this.policy == null && this.policyMapper == null)
            {
                throw new InvalidOperationException(Language.Tag("ex.NullPolicyArgs"));
            }

            if (this.policy == null)
            {
                // The mapped policy is stored in the field, so later calls reuse it without asking
                // the mapper again.
                this.policy = this.policyMapper.GetPolicy(this.signingCert);
            }

            // With no digest given, the policy's first digest algorithm is used, or else the
            // digest of the certificate's signature algorithm.
            if (this.dataDigestAlg == null)
            {
                if (this.policy.DigestAlgorithms.ListAny())
                {
                    this.dataDigestAlg = this.policy.DigestAlgorithms.First();
                }
                else
                {
                    this.dataDigestAlg = this.signingCert.SignatureAlgorithm.DigestAlgorithm;
                }
            }
            else
            {
                // A caller-supplied digest algorithm must appear in the policy list; with an empty
                // list, every supplied algorithm is rejected.
                if (!this.policy.DigestAlgorithms.Any(p => p.Oid == this.dataDigestAlg.Oid))
                {
                    throw new Exception(string.Format(Language.Tag("ex.DigestAlgNotPermitted"), this.dataDigestAlg.Name, this.dataDigestAlg.Oid));
                }
            }

            // A digest-only signature cannot encapsulate content it never received.
            if (generateGenerationAttributes && this.constructorToCoSignSignature)
            {
                throw new InvalidOperationException(Language.Tag("ex.CannotEncapNotDefinedData"));
            }

            // The signature algorithm is the policy's first choice, or else the certificate's own
            // algorithm.
            if (this.policy.SignatureAlgorithms.ListAny())
            {
                this.signatureAlg = this.policy.SignatureAlgorithms.First();
            }
            else
            {
                this.signatureAlg = this.signingCert.SignatureAlgorithm;
            }

            // When finishing a signature with a key or a precomputed value, any non-zero grace
            // period for the certificate is rejected.
            if (this.finishSignature && computingSignature)
            {
                if (this.policy.GracePeriodCatalog != null)
                {
                    var gracePeriod = this.policy.GracePeriodCatalog.GetGracePeriod(this.signingCert);
                    if (gracePeriod != TimeSpan.Zero)
                    {
                        throw new InvalidOperationException(Language.Tag("ex.IllegalGracePeriodOnECAdEsBs"));
                    }
                }
            }

            if (this.finishSignature)
            {
                // Rejects a co-signature that would add certificates or CRLs to a SignedData whose
                // signers already carry an archive timestamp.
                if (this.canCoSigDamagePrevArchiveTimestamp())
                {
                    throw new Exception(Language.Tag("ex.CannotIncludeCertsOrCrlsOnCosignatureWithArchiveTimestamp"));
                }

                if (this.tsRequester == null)
                {
                    this.tsRequester = PkiUtil.GlobalTimestampRequester;
                }
                // Without any requester, a Must level for any timestamp throws and a Should level
                // adds a warning. This happens only when computing, so GenerateToSignBytes adds no
                // warnings.
                if (this.tsRequester == null)
                {
                    if (computingSignature)
                    {
                        if (this.policy.AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.Must)
                        {
                            throw new InvalidOperationException(Language.Tag("ex.NoTimestampRequesterSigTstGeneratioRequired"));
                        }
                        if (this.policy.AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.Should)
                        {
                            this.Warnings.Add(Language.GetString(CadesMessageKeys.CantAddSignatureTs));
                        }
                        if (this.policy.AttributeGeneration.CadesCTimeStamp == GenerationRequirementLevels.Must)
                        {
                            throw new InvalidOperationException(Language.Tag("ex.NoTimestampRequesterCadesCTsGeneratioRequired"));
                        }
                        if (this.policy.AttributeGeneration.CadesCTimeStamp == GenerationRequirementLevels.Should)
                        {
                            this.Warnings.Add(Language.GetString(CadesMessageKeys.CantAddCadesCTs));
                        }
                        if (this.policy.AttributeGeneration.ArchiveTimestamp == GenerationRequirementLevels.Must)
                        {
                            throw new InvalidOperationException(Language.Tag("ex.NoTimestampRequesterArchiveTsGeneratioRequired"));
                        }
                        if (this.policy.AttributeGeneration.ArchiveTimestamp == GenerationRequirementLevels.Should)
                        {
                            this.Warnings.Add(Language.GetString(CadesMessageKeys.CantAddArchiveTs));
                        }
                    }
                }

                // Lets the user's configurator run on throwaway options to learn whether issuer or
                // revocation checks are disabled.
                if (this.configureCertificateValidation != null)
                {
                    // build a validation options purely to determine if online access is disallowed for both validity and revocation

                    var dummyOptions = new CertificateValidationOptions(this.policy);
                    this.configureCertificateValidation.Invoke(dummyOptions);

                    var attrGeneration = this.policy.AttributeGeneration;

                    // The condition reads (A and B) or (C and D). It throws when revocation or
                    // issuer checks are off but the policy embeds revocation data, or when issuer
                    // checks are off but the policy needs chain certificates or references. For
                    // example, disabling revocation with IncludeCrlsInSignedData set throws.
                    if ((!dummyOptions.ValidateRevocationStatus || !dummyOptions.ValidateIssuer)
                        && (attrGeneration.IncludeCrlsInSignedData || attrGeneration.IncludeRevocationValues || attrGeneration.IncludeCompleteRevocationReferences)
                        || (!dummyOptions.ValidateIssuer && ((attrGeneration.IncludeCertificatesInSignedData != InclusionLevel.No && attrGeneration.IncludeCertificatesInSignedData != InclusionLevel.SigningCertificateOnly) || attrGeneration.IncludeCertificateValues || attrGeneration.IncludeCompleteCertificateReferences || attrGeneration.IncludeFullPathReferenceInSigningCertificateAttribute)))
                    {
                        throw new InvalidOperationException(Language.Tag("ex.PolicyRequiresUnavailableResourceViaCertValConfigurator"));
                    }
                }
            }

            if (computingSignature)
            {
                // When computing, either signature bytes or a private key must be available.
                if (this.signatureBytes == null && signingCertWithKey == null)
                {
                    throw new InvalidOperationException(Language.Tag("ex.NullSignatureBytesArgs"));
                }
            }

            // build temporary validation options just to perform a quick offline validation

            var quickND = new CertificateValidationOptions(this.policy) { ValidationLevels = this.policy.ValidationLevels };

            // Forces offline checks while keeping the user's validity and root-trust choices.
            configureCadesQuickValidation(quickND);

            var validationResults = this.signingCert.Validate(quickND);

            // The quick result is exposed until computeSignature replaces it with the full one.
            this.ValidationResults = validationResults;

            if (!validationResults.IsValid)
            {
                throw new ValidationException(validationResults);
            }
        }

        /// <summary>
        /// Detects whether the co-signature might damage a previous archive timestamp.
        /// </summary>
        private bool canCoSigDamagePrevArchiveTimestamp()
        {
            // Returns true only when co-signing, when the policy adds certificates or CRLs, and
            // when some existing signer carries an archive-timestamp attribute.
            if (this.signedData == null)
            {
                return false; // new signature, no co-signature
            }

            // For example, InclusionLevel.No with IncludeCrlsInSignedData false returns false,
            // because the existing sets are kept as they are.
            if (this.policy.AttributeGeneration.IncludeCertificatesInSignedData == InclusionLevel.No && !this.policy.AttributeGeneration.IncludeCrlsInSignedData)
            {
                return false; // no additional certs or crls added
            }

            // check if there is at least one archive TS

            try
            {
                // Any error while reading the existing SignerInfos is swallowed, and the method
                // then returns false.
                BC.Asn1.Asn1Set signerInfos = this.signedData.SignerInfos;
                foreach (var obj in signerInfos)
                {
                    BC.Asn1.Asn1Set uaList = BC.Asn1.Cms.SignerInfo.GetInstance(obj)?.UnauthenticatedAttributes;
                    if (uaList != null)
                    {
                        foreach (var o in uaList)
                        {
                            var attr = BC.Asn1.Cms.Attribute.GetInstance(o);
                            if (attr.AttrType.Id == Oids.ArchiveTimestamp)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Applies the offline configurator, then copies only ValidateValidity and
        /// ValidateRootTrust from the user's configurator; other user settings do not affect this
        /// quick check.
        /// </summary>
        private void configureCadesQuickValidation(CertificateValidationOptions options)
        {
            // * configure the expectation to work offline:
            PkiUtil.OfflineSignerConfigurator(options);

            // * keep the user's choices for the validity and root trust checks
            if (this.configureCertificateValidation != null)
            {
                var userOptions = new CertificateValidationOptions(this.policy);
                this.configureCertificateValidation(userOptions);

                options.ValidateValidity = userOptions.ValidateValidity;
                options.ValidateRootTrust = userOptions.ValidateRootTrust;
            }
        }

        /// <summary>
        /// Computes the content digest once. A stored digest, whether given or computed earlier, is
        /// kept as it is.
        /// </summary>
        private void computeMessageDigest()
        {
            if (this.dataDigestValue != null)
            {
                return;
            }

            if (this.dataToSign != null)
            {
                // Rewinds first, since the stream may already have been read.
                this.dataToSign.Position = 0;
                this.dataDigestValue = this.dataDigestAlg.ComputeHash(this.dataToSign);
            }
            else // this.signedData != null
            {
                // Reached when co-signing with encapsulated content; verifyParameters has already
                // rejected a detached co-sign that has no data.
                this.dataDigestValue = this.signedData.EncapsulatedContentInfo.Content.ComputeDigest(this.dataDigestAlg);
            }
        }

        /// <summary>
        /// The content type comes from the existing SignedData when co-signing, or else from
        /// cmsContentType, defaulting to Data, just as WriteSignature does.
        /// </summary>
        private BC.Asn1.Cms.Attribute generateContentTypeAttribute()
        {
            CmsContentType ct = null;
            if (this.signedData != null)
            {
                ct = this.signedData.EncapsulatedContentInfo.ContentType;
            }
            else
            {
                ct = this.cmsContentType;
                if (ct == null)
                {
                    ct = CmsContentType.Data;
                }
            }
            return CadesEncoding.EncodeContentTypeAttribute(ct);
        }

        private BC.Asn1.Cms.Attribute generateMessageDigestAttribute()
        {
            // The digest is computed, or taken from the field, before it is encoded.
            this.computeMessageDigest();

            return CadesEncoding.EncodeMessageDigestAttribute(this.dataDigestValue);
        }

        private BC.Asn1.Cms.Attribute generateSignerAttribute()
        {
            return CadesEncoding.EncodeSignerAttributeAttribute(this.attributeCertificates);
        }

        /// <summary>
        /// References the whole certificate chain when the policy asks for the full path, otherwise
        /// only the signing certificate.
        /// </summary>
        private BC.Asn1.Cms.Attribute generateSigningCertificateAttribute()
        {
            var scChain = new List<PKCertificate>();
            if (this.policy.AttributeGeneration.IncludeFullPathReferenceInSigningCertificateAttribute)
            {
                scChain.AddRange(this.signingCert.GetCertificateChain());
            }
            else
            {
                scChain.Add(this.signingCert);
            }

            // SHA-1 is passed when the policy forces the v1 form; otherwise dataDigestAlg is used.
            return CadesEncoding.EncodeSigningCertificateAttribute(scChain, this.policy.ForceSigningCertificateV1 ? DigestAlgorithm.SHA1 : this.dataDigestAlg);
        }

        private BC.Asn1.Cms.Attribute generateSignaturePolicyIdentifierAttribute()
        {
            // The policy URI qualifier is included only when its flag is set in the policy.
            System.Uri policyUri = (this.policy.AttributeGeneration.SignaturePolicyQualifiers & CadesPolicySpec.SignaturePolicyQualifiers.Uri) == CadesPolicySpec.SignaturePolicyQualifiers.Uri ? this.policy.PolicyUri : null;
            if ((this.policy.AttributeGeneration.SignaturePolicyQualifiers & CadesPolicySpec.SignaturePolicyQualifiers.UserNotice) == CadesPolicySpec.SignaturePolicyQualifiers.UserNotice)
            {
                throw new NotImplementedException();
            }

            return CadesEncoding.EncodeSignaturePolicyIdentifierAttribute(this.policy.PolicyOid, this.policy.PolicyDigest, policyUri);
        }

        private BC.Asn1.Cms.Attribute generateSigningTimeAttribute()
        {
            // The time is read when the attributes are generated, and it stays fixed because the
            // attribute set is cached.
            return CadesEncoding.EncodeSigningTimeAttribute(PkiTimeProvider.Now);
        }

        private BC.Asn1.Cms.Attribute generateSignatureTimestampAttribute()
        {
            // Timestamps the hash of signatureValue computed with dataDigestAlg.
            DigestAlgorithmAndValue digest = new DigestAlgorithmAndValue(this.dataDigestAlg, this.dataDigestAlg.ComputeHash(this.signatureValue));
            CadesTimestamp sigTst = this.tsRequester.GetTimestamp(digest);

            CadesTimestamp sigTstUpdated = null;
            // When the timestamp policy wants references or values, the token is edited to add
            // them. Any error there is swallowed and the unedited token is used instead.
            if (this.policy.SignatureTimestampPolicy != null)
            {
                if (this.policy.SignatureTimestampPolicy.AttributeGeneration.IncludeCompleteCertificateReferences
                    || this.policy.SignatureTimestampPolicy.AttributeGeneration.IncludeCompleteRevocationReferences
                    || this.policy.SignatureTimestampPolicy.AttributeGeneration.IncludeCertificateValues
                    || this.policy.SignatureTimestampPolicy.AttributeGeneration.IncludeRevocationValues)
                {
                    try
                    {
                        var editor = CadesSignatureEditor.Open(sigTst);
                        editor.AdjustReferencesAndValues(sigTst.Signers.First(), this.policy.SignatureTimestampPolicy, this.crlStore);

                        sigTstUpdated = editor.GetSignature() as CadesTimestamp;
                    }
                    catch { }
                }
            }

            if (sigTstUpdated != null)
            {
                return CadesEncoding.EncodeSignatureTimestampAttribute(sigTstUpdated);
            }
            else
            {
                return CadesEncoding.EncodeSignatureTimestampAttribute(sigTst);
            }
        }

        private BC.Asn1.Cms.Attribute generateCompleteCertificationReferencesAttribute()
        {
            // References every validated certificate except the signing certificate itself.
            return CadesEncoding.EncodeCompleteCertificateReferencesAttribute(this.ValidationResults.GetValidatedCertificates().FindAll(c => !c.Equals(this.signingCert)).ConvertAll(c => (PKCertificate)c), this.dataDigestAlg);
        }

        private BC.Asn1.Cms.Attribute generateCompleteRevocationReferencesAttribute()
        {
            // Also puts each used CRL into the CRL store, keyed by the data digest algorithm, when
            // a store is configured.
            var usedRevInfo = this.ValidationResults.GetAllUsedRevocationValues();

            if (this.crlStore != null)
            {
                foreach (var crl in usedRevInfo.SelectMany(rv => rv.UsedCrls))
                {
                    this.crlStore.PutCrl(this.dataDigestAlg, crl.EncodedValue);
                }
            }

            return CadesEncoding.EncodeCompleteRevocationReferencesAttribute(usedRevInfo, this.dataDigestAlg);
        }

        private BC.Asn1.Cms.Attribute generateCadesCTimestampAttribute()
        {
            // The message covers signatureValue and the unsigned attributes added so far, so the
            // order of the earlier generators changes what is timestamped.
            var cadesCTstMessageBytes = CadesEncoding.EncodeCadesCTimestampMessage(signatureValue, unsignedAttributes);

            DigestAlgorithmAndValue digest = new DigestAlgorithmAndValue(this.dataDigestAlg, this.dataDigestAlg.ComputeHash(cadesCTstMessageBytes));
            var cadesCTst = this.tsRequester.GetTimestamp(digest);

            // As with the signature timestamp, a failed edit falls back to the unedited token.
            CadesTimestamp cadesCTstUpdated = null;
            if (this.policy.CadesCTimestampPolicy != null)
            {
                if (this.policy.CadesCTimestampPolicy.AttributeGeneration.IncludeCompleteCertificateReferences
                    || this.policy.CadesCTimestampPolicy.AttributeGeneration.IncludeCompleteRevocationReferences
                    || this.policy.CadesCTimestampPolicy.AttributeGeneration.IncludeCertificateValues
                    || this.policy.CadesCTimestampPolicy.AttributeGeneration.IncludeRevocationValues)
                {
                    try
                    {
                        var editor = CadesSignatureEditor.Open(cadesCTst);
                        editor.AdjustReferencesAndValues(cadesCTst.Signers.First(), this.policy.CadesCTimestampPolicy, this.crlStore);

                        cadesCTstUpdated = editor.GetSignature() as CadesTimestamp;
                    }
                    catch { }
                }
            }

            if (cadesCTstUpdated != null)
            {
                return CadesEncoding.EncodeCadesCTimestampAttribute(cadesCTstUpdated);
            }
            else
            {
                return CadesEncoding.EncodeCadesCTimestampAttribute(cadesCTst);
            }
        }

        private BC.Asn1.Cms.Attribute generateCertificateValuesAttribute()
        {
            // Embeds every validated certificate except the signing certificate.
            return CadesEncoding.EncodeCertificateValuesAttribute(this.ValidationResults.GetValidatedCertificates().FindAll(c => !c.Equals(this.signingCert)).ConvertAll(c => (PKCertificate)c));
        }

        private BC.Asn1.Cms.Attribute generateRevocationValuesAttribute()
        {
            // Embeds all revocation values used by the full validation.
            return CadesEncoding.EncodeRevocationValuesAttribute(this.ValidationResults.GetAllUsedRevocationValues());
        }

        /// <summary>
        /// Disposes the content stream, which is the caller's own stream when a seekable one was
        /// passed to SetDataToSign, and disposes the parsed SignedData.
        /// </summary>
        public void Dispose()
        {
            if (this.dataToSign != null)
            {
                this.dataToSign.Dispose();
            }

            if (this.signedData != null)
            {
                this.signedData.Dispose();
            }
        }
    }
}
