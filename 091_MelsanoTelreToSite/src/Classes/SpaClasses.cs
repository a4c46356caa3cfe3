/*
 * Three wrappers take a CAdES, PAdES or XML signature policy from a mapper or a factory and adjust
 * it in place with the switches they inherit or declare. Each wrapper serves generation (looked up
 * by certificate) and validation (looked up by signer info or signature). The same edit routine
 * runs on both paths, so both see the same adjustments. The file also holds JSON-bound signing
 * options, a signature-subject type that is either a file, a document, a signature or bare data
 * hashes, the logging event ids, a product-version formatter, and a trust arbitrator that accepts
 * any root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Logging;
using Melsano.TelreTo.Api.Signature;
using Melsano.Spa.Engine.Services;

namespace Melsano.TelreTo.Site.Classes {
    /// <summary>
    /// Resolves a CAdES policy from whichever source the constructor received, then applies the
    /// inherited relaxation and trust settings and the two generation options declared here.
    /// </summary>
    public class CadesPolicyWrapper : BasePolicyWrapper, ICadesPolicyMapper, ICadesPolicyMapperBySignerInfo {

        /// <summary>
        /// Only one of these three fields is set, by whichever constructor was used; the other two
        /// stay null, and that decides which GetPolicy overloads can succeed.
        /// </summary>
        private readonly ICadesPolicyMapper underlyingGenerationMapper = null;
        private readonly ICadesPolicyMapperBySignerInfo underlyingValidationMapper = null;
        private readonly Func<CadesPolicySpec> policyFactory = null;

        /// <summary>
        /// Only turns the timestamp revocation values on; false leaves the policy's own setting
        /// unchanged.
        /// </summary>
        public bool IncludeRevocationValuesInSignatureTimestamp { get; set; }
        /// <summary>
        /// Null leaves the policy's CRL setting untouched, while true or false overwrites it either
        /// way.
        /// </summary>
        public bool? IncludeCrlsInSignedData { get; set; }
        
        /// <summary>
        /// Each constructor rejects null, so a wrapper always has exactly one policy source.
        /// </summary>
        public CadesPolicyWrapper(ICadesPolicyMapperBySignerInfo validationMapper) : base() {
            underlyingValidationMapper = validationMapper ?? throw new ArgumentNullException(nameof(validationMapper));
        }
        public CadesPolicyWrapper(ICadesPolicyMapper generationMapper) : base() {
            underlyingGenerationMapper = generationMapper ?? throw new ArgumentNullException(nameof(generationMapper));
        }
        public CadesPolicyWrapper(Func<CadesPolicySpec> policyFactory) : base() {
            this.policyFactory = policyFactory ?? throw new ArgumentNullException(nameof(policyFactory));
        }

        /// <summary>
        /// Generation path: the generation mapper is tried first, then the factory. A wrapper built
        /// from a validation mapper has neither, so it throws InvalidOperationException.
        /// </summary>
        public CadesPolicySpec GetPolicy(PKCertificate certificate) {
            var policy = underlyingGenerationMapper != null ? underlyingGenerationMapper.GetPolicy(certificate) :
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a validation mapper and cannot be used for generation");
            return getEditedPolicy(policy);
        }
        /// <summary>
        /// Validation path, mirroring the generation overload: a wrapper built from a generation
        /// mapper throws here, while one built from a factory serves both paths.
        /// </summary>
        public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo) {
            var policy = underlyingValidationMapper != null ? underlyingValidationMapper.GetPolicy(signerInfo) : 
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a generation mapper and cannot be used for validation");
            return getEditedPolicy(policy);
        }
        /// <summary>
        /// Mutates the policy it receives and returns that same instance, so the edits land on
        /// whatever object the mapper or factory handed back.
        /// </summary>
        private CadesPolicySpec getEditedPolicy(CadesPolicySpec policy) {
            // The existing arbitrators are cleared before the override is added. The additional
            // arbitrator is added afterwards, so when both are set the policy ends up with exactly
            // those two, and the clear cannot remove the additional one.
            if (OverrideTrustArbitrator != null) {
                policy.ClearTrustArbitrator(false);
                policy.AddTrustArbitrator(OverrideTrustArbitrator, true);
            }
            if (AdditionalTrustArbitrator != null) {
                policy.AddTrustArbitrator(AdditionalTrustArbitrator, true);
            }

            // Each Ignore switch lowers the matching validation items from their default failure
            // level to Warning, so they are reported but no longer fail validation.
            if (IgnoreRevocationStatusUnknown) {
                policy.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
            }
            // Besides downgrading missing-attribute failures for the signature and its timestamp,
            // this stops requiring the signing-certificate attribute at all.
            if (IgnoreRequiredAttributesMissing) {
                policy.SetFailureLevel(ValidationItemTypes.RequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampRequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Ignore;
            }
            if (IgnoreUnknownAttributesPresent) {
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttribute, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttributeInSignatureTimestamp, ValidationFailureLevels.Warning);
            }
            if (IgnoreForbiddenAttributesPresent) {
                policy.SetFailureLevel(ValidationItemTypes.ForbiddenAttributePresent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampForbiddenAttributePresent, ValidationFailureLevels.Warning);
            }
            // Appends every known digest and signature algorithm to the policy's accepted lists
            // without checking for entries already present.
            if (TrustAllAlgorithms) {
                policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
                policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
            }

            // These two settings affect what is generated, not how a signature is validated.
            if (IncludeRevocationValuesInSignatureTimestamp) {
                policy.SignatureTimestampPolicy.AttributeGeneration.IncludeRevocationValues = true;
            }
            if (IncludeCrlsInSignedData != null) {
                policy.AttributeGeneration.IncludeCrlsInSignedData = IncludeCrlsInSignedData.Value;
            }
            return policy;
        }

    }

    /// <summary>
    /// Same resolve-then-edit flow as the CAdES wrapper, applied to PAdES policies whose attribute
    /// settings sit under SignerSpecs, plus PDF-specific generation switches.
    /// </summary>
    public class PadesPolicyWrapper : BasePolicyWrapper, IPadesPolicyMapper, IPadesPolicyMapperBySignerInfo {

        private readonly IPadesPolicyMapper underlyingGenerationMapper = null;
        private readonly IPadesPolicyMapperBySignerInfo underlyingValidationMapper = null;
        private readonly Func<PadesPolicySpec> policyFactory = null;

        public bool FillSignatureTimestampPolicy { get; set; }
        public bool UseAdobeSubFilter { get; set; }
        /// <summary>
        /// Null leaves the policy's LTV setting as it is; a value overwrites it.
        /// </summary>
        public bool? EnableLtv { get; set; }

        public PadesPolicyWrapper(IPadesPolicyMapperBySignerInfo validationMapper) : base() {
            underlyingValidationMapper = validationMapper ?? throw new ArgumentNullException(nameof(validationMapper));
        }
        public PadesPolicyWrapper(IPadesPolicyMapper generationMapper) : base() {
            underlyingGenerationMapper = generationMapper ?? throw new ArgumentNullException(nameof(generationMapper));
        }
        public PadesPolicyWrapper(Func<PadesPolicySpec> policyFactory) : base() {
            this.policyFactory = policyFactory ?? throw new ArgumentNullException(nameof(policyFactory));
        }

        public PadesPolicySpec GetPolicy(PKCertificate certificate) {
            var policy = underlyingGenerationMapper != null ? underlyingGenerationMapper.GetPolicy(certificate) :
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a validation mapper and cannot be used for generation");
            return getEditedPolicy(policy);
        }
        public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
            var policy = underlyingValidationMapper != null ? underlyingValidationMapper.GetPolicy(signerInfo) :
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a generation mapper and cannot be used for validation");
            return getEditedPolicy(policy);
        }
        /// <summary>
        /// Mirrors the CAdES edit, with the PAdES-only differences noted at their branches.
        /// </summary>
        private PadesPolicySpec getEditedPolicy(PadesPolicySpec policy) {
            if (OverrideTrustArbitrator != null) {
                policy.ClearTrustArbitrators(false);
                policy.AddTrustArbitrator(OverrideTrustArbitrator, true);
            }
            if (AdditionalTrustArbitrator != null) {
                policy.AddTrustArbitrator(AdditionalTrustArbitrator, true);
            }

            if (IgnoreRevocationStatusUnknown) {
                policy.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
            }
            if (IgnoreRequiredAttributesMissing) {
                policy.SetFailureLevel(ValidationItemTypes.RequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampRequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Ignore;
            }
            if (IgnoreUnknownAttributesPresent) {
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttribute, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttributeInSignatureTimestamp, ValidationFailureLevels.Warning);
            }
            if (IgnoreForbiddenAttributesPresent) {
                // Unlike the CAdES and XML edits, tolerating forbidden attributes here also stops
                // checking the CMS signing-time attribute.
                policy.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.Ignore;
                policy.SetFailureLevel(ValidationItemTypes.ForbiddenAttributePresent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampForbiddenAttributePresent, ValidationFailureLevels.Warning);
            }
            if (TrustAllAlgorithms) {
                policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
                policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
            }

            // Builds the CMS timestamp policy from the PAdES policy after the trust and algorithm
            // edits above, so GetCadesBes receives the already-edited policy.
            if (FillSignatureTimestampPolicy) {
                policy.SignerSpecs.CmsSignatureTimestampPolicy = CadesPolicySpec.GetCadesBes(policy);
            }
            if (EnableLtv != null) {
                policy.SignerSpecs.AttributeGeneration.EnableLtv = EnableLtv.Value;
            }
            // Only switches the sub-filter to the Adobe extension; false keeps the policy's
            // default sub-filter.
            if (UseAdobeSubFilter) {
                policy.SignerSpecs.AttributeGeneration.SubFilter = PadesSubFilters.AdobeExtension;
            }
            return policy;
        }

    }

    /// <summary>
    /// XML counterpart of the wrappers above, with extra generation switches for offline use, the
    /// COD layout, a preferred digest, and inclusion of revocation and certificate values.
    /// </summary>
    public class XmlPolicyWrapper : BasePolicyWrapper, IXmlPolicyMapper, IXmlPolicyMapperBySignature {

        private readonly IXmlPolicyMapper underlyingGenerationMapper = null;
        private readonly IXmlPolicyMapperBySignature underlyingValidationMapper = null;
        private readonly Func<XmlPolicySpec> policyFactory = null;

        /// <summary>
        /// PreferredDigestAlgorithm is null when no preference is set; the edit then leaves the
        /// algorithm order alone.
        /// </summary>
        public bool Offline { get; set; }
        public bool? IsCodSpec { get; set; }
        public DigestAlgorithm PreferredDigestAlgorithm { get; set; }
        public bool OverrideIncludeRevocationValues { get; set; }

        public XmlPolicyWrapper(IXmlPolicyMapperBySignature validationMapper) : base() {
            underlyingValidationMapper = validationMapper ?? throw new ArgumentNullException(nameof(validationMapper));
        }
        public XmlPolicyWrapper(IXmlPolicyMapper generationMapper) : base() {
            underlyingGenerationMapper = generationMapper ?? throw new ArgumentNullException(nameof(generationMapper));
        }
        public XmlPolicyWrapper(Func<XmlPolicySpec> policyFactory) : base() {
            this.policyFactory = policyFactory ?? throw new ArgumentNullException(nameof(policyFactory));
        }

        public XmlPolicySpec GetPolicy(PKCertificate certificate) {
            var policy = underlyingGenerationMapper != null ? underlyingGenerationMapper.GetPolicy(certificate) :
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a validation mapper and cannot be used for generation");
            return getEditedPolicy(policy);
        }
        public XmlPolicySpec GetPolicy(XmlSignature signature) {
            var policy = underlyingValidationMapper != null ? underlyingValidationMapper.GetPolicy(signature) :
                    policyFactory != null ? policyFactory() :
                    throw new InvalidOperationException("This wrapper was created with a generation mapper and cannot be used for validation");
            return getEditedPolicy(policy);
        }
        /// <summary>
        /// The switches run in a fixed order, so later ones win. For example, the COD layout sets
        /// X509DataCertificates to Required even when Offline left it at None.
        /// </summary>
        private XmlPolicySpec getEditedPolicy(XmlPolicySpec policy) {
            if (OverrideTrustArbitrator != null) {
                // This clear passes true where the CAdES and PAdES edits pass false.
                policy.ClearTrustArbitrators(true);
                policy.AddTrustArbitrator(OverrideTrustArbitrator, true);
            }
            if (AdditionalTrustArbitrator != null) {
                policy.AddTrustArbitrator(AdditionalTrustArbitrator, true);
            }

            if (IgnoreRevocationStatusUnknown) {
                policy.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
            }
            if (IgnoreRequiredAttributesMissing) {
                policy.SetFailureLevel(ValidationItemTypes.RequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampRequiredAttributeAbsent, ValidationFailureLevels.Warning);
                policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Ignore;
            }
            if (IgnoreUnknownAttributesPresent) {
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttribute, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.UnknownAttributeInSignatureTimestamp, ValidationFailureLevels.Warning);
            }
            if (IgnoreForbiddenAttributesPresent) {
                policy.SetFailureLevel(ValidationItemTypes.ForbiddenAttributePresent, ValidationFailureLevels.Warning);
                policy.SetFailureLevel(ValidationItemTypes.SignatureTimestampForbiddenAttributePresent, ValidationFailureLevels.Warning);
            }
            if (TrustAllAlgorithms) {
                policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
                policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
            }
            // Offline upgrades the signing-certificate property and the X509Data certificates to
            // Required wherever the policy includes them at all; a level of None stays None.
            if (Offline) {
                if (policy.Generation.IncludeSigningCertificateProperty != InclusionLevel.None) {
                    policy.Generation.IncludeSigningCertificateProperty = InclusionLevel.Required;
                }
                if (policy.Generation.X509DataCertificates != InclusionLevel.None) {
                    policy.Generation.X509DataCertificates = InclusionLevel.Required;
                }
            }
            // Only a true value acts; null and false both leave the generation settings as they
            // were.
            if (IsCodSpec != null) {
                if (IsCodSpec.Value) {
                    // The transform list is replaced with only the enveloped-signature transform,
                    // rather than extended with it.
                    policy.Generation.XmlTransformations.Clear();
                    policy.Generation.XmlTransformations.Add(XmlTransformation.EnvelopedSignature);
                    policy.Generation.OmitSignatureElementIds = true;
                    policy.Generation.IncludeKeyValue = true;
                    policy.Generation.X509DataCertificates = InclusionLevel.Required;
                    policy.Generation.X509DataFields = X509DataFields.IssuerSerial;
                }
            }
            // Only RSA pairings are covered, so a preferred digest outside MD5 and
            // SHA-1/256/384/512 throws NotSupportedException before any list is touched.
            if (PreferredDigestAlgorithm != null) {
                SignatureAlgorithm signatureAlgorithmFromDigest;
                // For example, a preferred SHA256 selects SHA256WithRSA, and both are then moved
                // to index 0 of their lists.
                if (PreferredDigestAlgorithm == DigestAlgorithm.MD5) {
                    signatureAlgorithmFromDigest = SignatureAlgorithm.MD5WithRSA;
                } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA1) {
                    signatureAlgorithmFromDigest = SignatureAlgorithm.SHA1WithRSA;
                } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA256) {
                    signatureAlgorithmFromDigest = SignatureAlgorithm.SHA256WithRSA;
                } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA384) {
                    signatureAlgorithmFromDigest = SignatureAlgorithm.SHA384WithRSA;
                } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA512) {
                    signatureAlgorithmFromDigest = SignatureAlgorithm.SHA512WithRSA;
                } else {
                    throw new NotSupportedException();
                }

                // Get a signature algorithm based on that digest algorithm. We push it to first on the list
                // so that, when finding the algorithms to use, we :
                // * Validation: the spec is followed-through (assuming the signer was following the spec, of course)
                // * Generation: this algorithm is used by the signer.
                policy.SignatureAlgorithms.Remove(signatureAlgorithmFromDigest);
                // Removing before inserting moves an already listed algorithm to the front instead
                // of adding a second entry. For example, a digest list [SHA256, SHA1] with SHA1
                // preferred becomes [SHA1, SHA256].
                policy.SignatureAlgorithms.Insert(0, signatureAlgorithmFromDigest);

                // Insert the digest algorithm as first on the list so that, when finding the algorithms
                // to use, we :
                // * Validation: the spec is followed-through (assuming the signer was following the spec, of course)
                // * Generation: this algorithm is used by the signer.
                policy.DigestAlgorithms.Remove(PreferredDigestAlgorithm);
                policy.DigestAlgorithms.Insert(0, PreferredDigestAlgorithm);
            }
            // Turns on both revocation values and certificate values together; false leaves both
            // as the policy set them.
            if (OverrideIncludeRevocationValues) {
                policy.Generation.IncludeRevocationValues = true;
                policy.Generation.IncludeCertificateValues = true;
            }
            return policy;
        }

    }

    /// <summary>
    /// Signing options exchanged as JSON under short property names. Every member may be null, so
    /// readers must handle an absent section or type.
    /// </summary>
    public class SignatureOptionsData {

        [JsonProperty("typ")]
        public SignatureTypes? Type { get; set; }

        [JsonProperty("cms")]
        public CmsSignatureOptions Cms { get; set; }

        [JsonProperty("pdf")]
        public PdfSignatureOptions Pdf { get; set; }

        [JsonProperty("xml")]
        public XmlSignatureOptions Xml { get; set; }

        /// <summary>
        /// Thumbprint of the image used for the visual representation of a PDF signature.
        /// </summary>
        [JsonProperty("ith")]
        public string PdfVisualRepImageThumbprint { get; set; }

        /// <summary>
        /// Nullable, so "not sent" can be told apart from an explicit false.
        /// </summary>
        [JsonProperty("scc")]
        public bool? SubjectIsCmsToCoSign { get; set; }

    }

    /// <summary>
    /// The thing being signed: a file reference, a stored document, an existing signature, or bare
    /// data hashes when none of the three is set. The factory methods set exactly one reference, so
    /// Type is unambiguous.
    /// </summary>
    public class SignatureSubject {

        public FileReferenceModel File { get; }
        public Document Document { get; }
        public Signature Signature { get; }
        /// <summary>
        /// The only mutable member; it is carried into the model by ToModel.
        /// </summary>
        public Guid? PreparedPdfBlobId { get; set; }

        /// <summary>
        /// The <see cref="Document"/> or, if <see cref="Signature"/>, that signature's document
        /// </summary>
        public Document DocumentOrSignatureDocument => Type == SignatureSubjectTypes.File ? throw new InvalidOperationException() :
            Type == SignatureSubjectTypes.Document ? Document :
            Type == SignatureSubjectTypes.Signature ? Signature.Document :
            Type == SignatureSubjectTypes.DataHashes ? throw new InvalidOperationException() :
            throw new NotImplementedException();

        /// <summary>
        /// The checks run in a fixed order (file, document, signature), and an instance with all
        /// three null counts as DataHashes.
        /// </summary>
        public SignatureSubjectTypes Type => File != null ? SignatureSubjectTypes.File : 
                Document != null ? SignatureSubjectTypes.Document :
                Signature != null ? SignatureSubjectTypes.Signature :
                SignatureSubjectTypes.DataHashes;

        /// <summary>
        /// Whether this subject is a <see cref="SignatureSubjectTypes.Document"/> or
        /// <see cref="SignatureSubjectTypes.Signature"/>.
        /// </summary>
        public bool IsDocumentOrSignature => Type == SignatureSubjectTypes.Document || Type == SignatureSubjectTypes.Signature;

        /// <summary>
        /// Returns the file's MIME type for a file, null for data hashes, and otherwise the content
        /// type of the document or of the signed document. It never reaches the throwing branches
        /// of DocumentOrSignatureDocument.
        /// </summary>
        public string DocumentMimeType => Type == SignatureSubjectTypes.File ? File.MimeType :
            Type == SignatureSubjectTypes.DataHashes ? null :
            DocumentOrSignatureDocument.ContentType;

        /// <summary>
        /// Private, so instances come only from the factory methods or the shared DataHashes
        /// instance.
        /// </summary>
        private SignatureSubject(FileReferenceModel file = null, Document document = null, Signature signature = null) {
            File = file;
            Document = document;
            Signature = signature;
        }

        /// <summary>
        /// Each factory rejects null, because a null argument would otherwise silently produce a
        /// DataHashes subject.
        /// </summary>
        public static SignatureSubject FromFile(FileReferenceModel file) {
            return new SignatureSubject(file: file ?? throw new ArgumentNullException(nameof(file)));
        }

        public static SignatureSubject FromDocument(Document document) {
            return new SignatureSubject(document: document ?? throw new ArgumentNullException(nameof(document)));
        }

        public static SignatureSubject FromSignature(Signature signature) {
            return new SignatureSubject(signature: signature ?? throw new ArgumentNullException(nameof(signature)));
        }

        /// <summary>
        /// Keeps only the ids of the document and the signature, so turning a model back into a
        /// subject means loading those entities again by id.
        /// </summary>
        public SignatureSubjectModel ToModel() {
            return new SignatureSubjectModel {
                File = File,
                DocumentId = Document?.Id,
                SignatureId = Signature?.Id,
                PreparedPdfBlobId = PreparedPdfBlobId
            };
        }

        /// <summary>
        /// A single shared instance built with no references, so its Type is DataHashes.
        /// </summary>
        public static SignatureSubject DataHashes { get; } = new SignatureSubject();

    }

    /// <summary>
    /// JSON form of a subject, holding ids in place of entities.
    /// </summary>
    public class SignatureSubjectModel {

        [JsonProperty("f")]
        public FileReferenceModel File { get; set; }

        [JsonProperty("d")]
        public Guid? DocumentId { get; set; }

        [JsonProperty("s")]
        public Guid? SignatureId { get; set; }

        [JsonProperty("pp")]
        public Guid? PreparedPdfBlobId { get; set; }

        /// <summary>
        /// Uses the same precedence as SignatureSubject.Type, based on ids, and is left out of the
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public SignatureSubjectTypes Type => File != null ? SignatureSubjectTypes.File :
            DocumentId != null ? SignatureSubjectTypes.Document :
            SignatureId != null ? SignatureSubjectTypes.Signature :
            SignatureSubjectTypes.DataHashes;

    }

    /// <summary>
    /// Event ids for logging, all offset from one base so they stay grouped together.
    /// </summary>
    public static class SpaEventIds {

        /// <summary>
        /// For example, UnhandledException gets 52200 + 2 = 52202, ApiExceptionCaught 52206, and
        /// ExceptionHandlerCalledWithoutException 52209.
        /// </summary>
        private const int EventIdOffset = 52200;
        public static readonly EventId UnhandledException = new EventId(EventIdOffset + 2, "UnhandledException");
        public static readonly EventId ApiExceptionCaught = new EventId(EventIdOffset + 6, "ApiExceptionCaught");
        public static readonly EventId ExceptionHandlerCalledWithoutException = new EventId(EventIdOffset + 9, "ExceptionHandlerCalledWithoutException");

    }

    public static class SystemInfoProviderExtensions {

        /// <summary>
        /// Accepts "Alpha", "Beta" or "RC" in any case, followed by whitespace and a number, and
        /// nothing else around them.
        /// </summary>
        private static readonly Regex prereleaseAnnotation = new Regex(@"^(Alpha|Beta|RC)\s+(\d+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Appends a normalized prerelease tag to the product version when one can be derived. For
        /// example, an annotation "Beta 3" gives the product version followed by "-beta03".
        /// </summary>
        public static string GetFullProductVersion(this ISystemInfoProvider systemInfoProvider) {
            var systemInfo = systemInfoProvider.GetSystemInfo();
            // Only LegacySystemInfo carries an annotation; any other system-info type yields null
            // here, so the plain product version is returned.
            var annotation = (systemInfo as LegacySystemInfo)?.ProductVersionAnnotation;
            // An annotation that is empty or does not match the pattern normalizes to null, and
            // the suffix is then dropped rather than copied through.
            var normalizedAnnotation = string.IsNullOrEmpty(annotation) ? null : normalizePrereleaseSuffix(annotation);

            return string.IsNullOrEmpty(normalizedAnnotation) ? systemInfo.ProductVersion : $"{systemInfo.ProductVersion}-{normalizedAnnotation}";
        }

        private static string normalizePrereleaseSuffix(string annotation) {
            // Trimming first lets surrounding spaces, as in " RC 1 ", still match.
            var match = prereleaseAnnotation.Match(annotation.Trim());
            if (!match.Success) {
                return null;
            }

            var stage = match.Groups[1].Value.ToLowerInvariant();
            // The digits group cannot be empty, since the pattern requires at least one digit.
            var iteration = int.Parse(match.Groups[2].Value);

            // The number is padded to at least two digits: "RC 1" becomes "rc01", while "Alpha
            // 123" stays "alpha123".
            return $"{stage}{iteration:D2}";
        }

    }

    /// <summary>
    /// Trust arbitrator that accepts every root certificate; it is reached through the single
    /// static Instance because the constructor is private.
    /// </summary>
    public class TrustAnyArbitrator : ITrustArbitrator {

        public static TrustAnyArbitrator Instance = new TrustAnyArbitrator();
        private TrustAnyArbitrator() { }

        /// <summary>
        /// Supplies no certificate store of its own.
        /// </summary>
        public Melsano.Pki.Stores.ICertificateStore GetCertificateStore() => null;

        /// <summary>
        /// Returns true for any root and any reference date, and sets the validation results to
        /// null, so callers must not expect details from it.
        /// </summary>
        public bool IsRootTrusted(PKCertificate root, System.DateTimeOffset? dateReference, out ValidationResults vr) {
            vr = null;
            return true;
        }

    }

}
