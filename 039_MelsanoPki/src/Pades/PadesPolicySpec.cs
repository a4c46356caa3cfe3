using Melsano.Pki.Cades;
using Melsano.Pki.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Pades
{
    /// <summary>
    /// Defines the policy for signing and validating PDF documents using PAdES.
    /// </summary>
    public class PadesPolicySpec : ITrustArbitrator
    {
        private SignerSpecs signerSpecs;
        private StamperSpecs stamperSpecs;
        private DateTimeOffset signingPeriodStart;
        private DateTimeOffset signingPeriodEnd;
        private List<DigestAlgorithm> digestAlgorithms;
        private List<SignatureAlgorithm> signatureAlgorithms;
        private List<PdfDeveloperExtension> extensions;
        private FailureLevelDictionary validationLevels;
        private IGracePeriodCatalog gracePeriodCatalog;
        private DateTimeOffset revocationData;
        private LinkedTrustArbitrator linkedTrustArbitrator;

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        public PadesPolicySpec()
        {
            // The constructor creates every collection and spec so that factory methods such as
            // GetBasic can call Add on them directly without null checks.
            this.SignerSpecs = new SignerSpecs();
            this.StamperSpecs = new StamperSpecs();
            this.SignatureAlgorithms = new List<SignatureAlgorithm>();
            this.DigestAlgorithms = new List<DigestAlgorithm>();
            this.linkedTrustArbitrator = new LinkedTrustArbitrator();
            this.Extensions = new List<PdfDeveloperExtension>();
            this.ValidationLevels = new FailureLevelDictionary();
            // These defaults accept revocation data issued before the grace period and unknown
            // signed or unsigned attributes. Annotation changes made after signing only raise a
            // warning. Any item not listed here gets whatever level FailureLevelDictionary returns
            // for a missing key.
            this.ValidationLevels[ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod] = ValidationFailureLevels.Ignore;
            this.ValidationLevels[ValidationItemTypes.UnknownSignedAttributesPresent] = ValidationFailureLevels.Ignore;
            this.ValidationLevels[ValidationItemTypes.UnknownUnsignedAttributesPresent] = ValidationFailureLevels.Ignore;
            this.ValidationLevels[ValidationItemTypes.PdfAnnotationChangesAfterSignature] = ValidationFailureLevels.Warning;
        }

        /// <summary>
        /// Gets or sets rules applied when signing a PDF document.
        /// </summary>
        public SignerSpecs SignerSpecs
        {
            get { return signerSpecs; }
            set { signerSpecs = value; }
        }

        /// <summary>
        /// Gets or sets rules applied when modifying a PDF document (e.g., adding timestamps, performing LTV procedures).
        /// </summary>
        public StamperSpecs StamperSpecs
        {
            get { return stamperSpecs; }
            set { stamperSpecs = value; }
        }

        /// <summary>
        /// Gets or sets the earliest possible signing time.
        /// </summary>
        public DateTimeOffset SigningPeriodStart
        {
            get { return signingPeriodStart; }
            set { signingPeriodStart = value; }
        }

        /// <summary>
        /// Gets or sets the latest possible signing time.
        /// </summary>
        public DateTimeOffset SigningPeriodEnd
        {
            get { return signingPeriodEnd; }
            set { signingPeriodEnd = value; }
        }

        /// <summary>
        /// Gets or sets the allowed digest algorithms in the signatures.
        /// </summary>
        public List<DigestAlgorithm> DigestAlgorithms
        {
            get { return digestAlgorithms; }
            set { digestAlgorithms = value; }
        }

        /// <summary>
        /// Gets or sets the allowed signature algorithm in the signatures.
        /// </summary>
        public List<SignatureAlgorithm> SignatureAlgorithms
        {
            get { return signatureAlgorithms; }
            set { signatureAlgorithms = value; }
        }

        /// <summary>
        /// Gets or sets the developer extensions expected in the PDF.
        /// </summary>
        internal List<PdfDeveloperExtension> Extensions
        {
            get { return extensions; }
            set { extensions = value; }
        }

        /// <summary>
        /// Gets or sets the dictionary with the validation levels for the various revocation items.
        /// </summary>
        internal FailureLevelDictionary ValidationLevels
        {
            get { return validationLevels; }
            set { validationLevels = value; }
        }

        /// <summary>
        /// Gets or sets the Grace Period catalog.
        /// </summary>
        internal IGracePeriodCatalog GracePeriodCatalog
        {
            get { return gracePeriodCatalog; }
            set { gracePeriodCatalog = value; }
        }

        /// <summary>
        /// Gets the revocation data that is used when validating a CAdES-C.timestamp.
        /// </summary>
        internal DateTimeOffset RevocationDate
        {
            get { return revocationData; }
            set { revocationData = value; }
        }

        /// <summary>
        /// Sets the failure level for a given item.
        /// </summary>
        /// <param name="failureType">The item affected by failure.</param>
        /// <param name="level">The failure level.</param>
        public void SetFailureLevel(ValidationItemTypes failureType, ValidationFailureLevels level)
        {
            // This writes into the same dictionary instance that GetSignerCadesPolicy hands to the
            // CAdES spec, so a level set here is also seen through any spec built from it.
            ValidationLevels[failureType] = level;
        }

        /// <summary>
        /// Gets the failure level for a given item.
        /// </summary>
        /// <param name="failureType">The item affected by failure.</param>
        /// <returns>The corresponding ValidationFailureLevels.</returns>
        public ValidationFailureLevels GetFailureLevel(ValidationItemTypes failureType)
        {
            return ValidationLevels[failureType];
        }

        /// <summary>
        /// Clears the trust arbitrators in this document signing policy.
        /// </summary>
        public void ClearTrustArbitrators(bool propagateToTimestampPolicies = false)
        {
            // This only empties this policy's own arbitrator chain. The timestamp validation spec
            // and the CMS signature timestamp policy are cleared only when propagation is
            // requested and the respective spec exists.
            linkedTrustArbitrator.Clear();

            if (propagateToTimestampPolicies && StamperSpecs != null && StamperSpecs.TimestampValidationSpec != null)
            {
                // False is passed so the timestamp spec does not pass the clear on any further.
                StamperSpecs.TimestampValidationSpec.ClearTrustArbitrator(false);
            }

            if (propagateToTimestampPolicies && SignerSpecs.CmsSignatureTimestampPolicy != null)
            {
                SignerSpecs.CmsSignatureTimestampPolicy.ClearTrustArbitrator(false);
            }
        }

        /// <summary>
        /// Adds a TrustArbitrator to this document signing policy.
        /// </summary>
        /// <param name="arbitrator">The arbitrator to be added.</param>
        /// <param name="propagateToTimestampPolicies">if set to <c>true</c>, also propagate the arbitrator to the timestamp policies.</param>
        public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false)
        {
            // The arbitrator is always added to this policy's chain. Propagation below only adds
            // it to the timestamp policies as well.
            this.linkedTrustArbitrator.Add(arbitrator);

            if (propagateToTimestampPolicies)
            {
                // The stamper timestamp spec is optional, so it is null-checked before the
                // arbitrator is copied into it.
                if (StamperSpecs != null && StamperSpecs.TimestampValidationSpec != null)
                {
                    StamperSpecs.TimestampValidationSpec.AddTrustArbitrator(arbitrator, false);
                }

                // The CMS signature timestamp policy gets the same arbitrator, so timestamps
                // inside the signature are checked against the same roots as the signer.
                if (SignerSpecs.CmsSignatureTimestampPolicy != null)
                {
                    SignerSpecs.CmsSignatureTimestampPolicy.AddTrustArbitrator(arbitrator, false);
                }
            }
        }

        /// <summary>
        /// Adds a set of TrustArbitrators to this document signing policy.
        /// </summary>
        /// <param name="arbitrators">The arbitrators to be added.</param>
        public void AddTrustArbitrator(IEnumerable<ITrustArbitrator> arbitrators)
        {
            // This overload has no propagation option, so the arbitrators reach only this policy's
            // chain and not the timestamp policies.
            this.linkedTrustArbitrator.Add(arbitrators);
        }

        /// <summary>
        /// Trust decisions come entirely from the linked arbitrators. With none added, the answer
        /// depends on how LinkedTrustArbitrator treats an empty chain.
        /// </summary>
        public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
        {
            return this.linkedTrustArbitrator.IsRootTrusted(root, dateReference, out vr);
        }

        /// <summary>
        /// Gets a store of known certificates for this policy.
        /// </summary>
        public ICertificateStore GetCertificateStore()
        {
            // The store is built from the linked arbitrators, so it reflects whatever has been
            // added or cleared so far.
            return this.linkedTrustArbitrator.GetCertificateStore();
        }

        /// <summary>
        /// Builds the CAdES policy used for the CMS signature inside the PDF. In PAdES, long-term
        /// validation data is stored in the document's DSS rather than in CMS attributes, so every
        /// LTV-related CAdES attribute is turned off for generation and forbidden for validation.
        /// </summary>
        internal CadesPolicySpec GetSignerCadesPolicy()
        {
            var spec = new CadesPolicySpec()
            {
                AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec()
                {
                    IncludeFullPathReferenceInSigningCertificateAttribute = false,

                    // copy this because CAdES has this in CadesPolicySpec, but we store it in SignerSpecs
                    IncludeSignaturePolicyIdentifier = this.SignerSpecs.AttributeGeneration.IncludeSignaturePolicyIdentifier,
                    SignaturePolicyQualifiers = this.SignerSpecs.AttributeGeneration.SignaturePolicyQualifiers,

                    // LTV data in the deprecated attribute - we do not want that in PAdES - and also not available at this step
                    IncludeSigningTime = false,
                    SignatureTimestamp = this.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp,
                    IncludeCompleteCertificateReferences = false,
                    IncludeCompleteRevocationReferences = false,
                    IncludeCertificateValues = false,
                    IncludeRevocationValues = false,
                    CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
                    ArchiveTimestamp = GenerationRequirementLevels.DontInclude,

                    IncludeSigningCertificateAttribute = this.SignerSpecs.AttributeGeneration.IncludeCmsSigningCertificateAttribute
                },
                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec()
                {
                    // copy
                    SignaturePolicyIdentifier = this.SignerSpecs.AttributeValidation.SignaturePolicyIdentifier,
                    SigningTime = this.SignerSpecs.AttributeValidation.CmsSigningTime,
                    SignatureTimestamp = this.SignerSpecs.AttributeValidation.CmsSignatureTimestamp,

                    // do not allow any, since they should not be present in regular CMS Signatures in PAdES
                    CompleteCertificateReferences = ValidationRequirementLevels.MustNot,
                    CompleteRevocationReferences = ValidationRequirementLevels.MustNot,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    CertificateValues = ValidationRequirementLevels.MustNot,
                    RevocationValues = ValidationRequirementLevels.MustNot,
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot,
                    CertCrlsReferencesTimestamp = ValidationRequirementLevels.MustNot,

                    SigningCertificateAttribute = this.SignerSpecs.AttributeValidation.SigningCertificateAttribute
                },

                // assign the policy as is
                SignatureTimestampPolicy = this.SignerSpecs.CmsSignatureTimestampPolicy,

                DigestAlgorithms = this.DigestAlgorithms,
                SignatureAlgorithms = this.SignatureAlgorithms
            };

            // The whole linked arbitrator is passed as one arbitrator, rather than a copy of its
            // members.
            spec.AddTrustArbitrator(this.linkedTrustArbitrator);

            // The signing period and policy identity are copied as values, so changing them on
            // this policy after the call does not affect the returned spec.
            spec.SigningPeriodStart = this.SigningPeriodStart;
            spec.SigningPeriodEnd = this.SigningPeriodEnd;
            spec.PolicyDigest = this.SignerSpecs.PolicyDigest;
            spec.PolicyOid = this.SignerSpecs.PolicyOid;
            spec.PolicyUri = this.SignerSpecs.PolicyUri;
            // The dictionary is shared by reference, not copied, so failure levels changed later
            // through SetFailureLevel also apply to the returned spec.
            spec.ValidationLevels = this.ValidationLevels;
            return spec;
        }



        /// <summary>
        /// Gets a default policy for PAdES signing (for a basic live signing operation).
        /// </summary>
        /// <param name="arbitrator">The TrustArbitrator to base the generated signature if none is provided, <see cref="TrustArbitrators.Windows"/> will be used.</param>
        /// <remarks>
        /// This policy can be used to perform generic signing/validation operations. 
        /// This policy includes a timestamp from the timestamp authority chosen by the user. This timestamp, however, is ephemeral in character, and does not enable for 
        /// long term validations. The point in time at which the signature process is completed establishes the point when the signature status of the signature is decisively determined.
        /// 
        /// Implementers may override this policy to supply their own parameters for signature generation and signature validation. Specific policies are available for signature standards authorities (e.g., ICP-Brasil).
        /// </remarks>
        public static PadesPolicySpec GetBasic(ITrustArbitrator arbitrator = null)
        {
            // A null arbitrator falls back to the Windows store, so the policy always has at least
            // one trust source.
            if (arbitrator == null)
            {
                arbitrator = TrustArbitrators.Windows;
            }

            var spec = new PadesPolicySpec();

            //    allow default algorithms
            spec.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
            // SHA-256 and SHA256WithRSA are added first, and the library's safe sets are appended
            // after them. A safe set that also contains these values leaves the same algorithms
            // allowed.
            spec.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
            spec.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms());
            spec.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms());

            // allow default hosts
            spec.AddTrustArbitrator(arbitrator);

            // signer
            spec.SignerSpecs = new SignerSpecs();

            // Data for LTV
            spec.SignerSpecs.AttributeGeneration = new SignerSpecs.AttributeGenerationSpec()
            {
                IncludeSignaturePolicyIdentifier = false,
                IncludeCmsSigningCertificateAttribute = true,
                CmsSignatureTimestamp = GenerationRequirementLevels.DontInclude,
            };
            // This must run after the algorithm lists are filled, because it copies them, and
            // after SignerSpecs has been replaced, because it only fills a null timestamp policy.
            fillDefaultTimestampPolicies(spec, arbitrator);

            // stamper
            spec.StamperSpecs = new StamperSpecs();
            // The basic policy lets the stamper add LTV data after signing, since the signature
            // itself carries none.
            spec.StamperSpecs.EnableLtv = true;
            // The timestamp validation spec gets its own copies of the algorithm lists, so later
            // edits to the policy's lists do not change which algorithms are accepted for
            // timestamps.
            spec.StamperSpecs.TimestampValidationSpec = new CadesPolicySpec()
            {
                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec()
                {
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    CertCrlsReferencesTimestamp = ValidationRequirementLevels.MustNot,
                    CertificateValues = ValidationRequirementLevels.MustNot,
                    CompleteCertificateReferences = ValidationRequirementLevels.MustNot,
                    CompleteRevocationReferences = ValidationRequirementLevels.MustNot,
                    RevocationValues = ValidationRequirementLevels.MustNot,
                    SignaturePolicyIdentifier = ValidationRequirementLevels.May,
                    SignatureTimestamp = ValidationRequirementLevels.MustNot,
                    SigningTime = ValidationRequirementLevels.May,
                    SigningCertificateAttribute = ValidationRequirementLevels.May
                },
                RevocationDate = spec.RevocationDate,
                DigestAlgorithms = new List<DigestAlgorithm>(spec.DigestAlgorithms),
                SignatureAlgorithms = new List<SignatureAlgorithm>(spec.SignatureAlgorithms),
                SigningPeriodStart = spec.SigningPeriodStart,
                SigningPeriodEnd = spec.SigningPeriodEnd
            };
            // The arbitrator is added directly to the timestamp spec, so the basic policy does not
            // rely on the propagate flag of AddTrustArbitrator.
            spec.StamperSpecs.TimestampValidationSpec.AddTrustArbitrator(arbitrator);

            return spec;
        }

        /// <summary>
        /// Gets a default policy for PAdES-T signing (for a basic live signing operation).
        /// </summary>
        public static PadesPolicySpec GetPadesT(ITrustArbitrator arbitrator = null)
        {
            // The null check is repeated so the same fallback arbitrator is used consistently
            // before GetBasic is called.
            if (arbitrator == null)
            {
                arbitrator = TrustArbitrators.Windows;
            }

            var spec = GetBasic(arbitrator);
            // PAdES-T is the basic policy with the CMS signature timestamp switched from not
            // included to required, both when generating and when validating. Changing only one
            // side would produce signatures this policy rejects, or accept signatures without a
            // timestamp.
            spec.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp = GenerationRequirementLevels.Must;
            spec.SignerSpecs.AttributeValidation.CmsSignatureTimestamp = ValidationRequirementLevels.Must;

            return spec;
        }

        /// <summary>
        /// Only fills the CMS signature timestamp policy when none is set, so a policy supplied by
        /// the caller is kept as is. The algorithm lists are copied, so they must already be filled
        /// when this runs.
        /// </summary>
        private static void fillDefaultTimestampPolicies(PadesPolicySpec spec, ITrustArbitrator arbitrator)
        {
            if (spec.SignerSpecs.CmsSignatureTimestampPolicy == null)
            {
                spec.SignerSpecs.CmsSignatureTimestampPolicy = new CadesPolicySpec()
                {
                    // define everything not needed

                    // TSTs don't need to generate additional attributes
                    AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec(),

                    // basic validation
                    AttributeValidation = new CadesPolicySpec.AttributeValidationSpec(),

                    // copy the signature algorithms
                    SignatureAlgorithms = new List<SignatureAlgorithm>(spec.SignatureAlgorithms),

                    // copy the digest algorithms also
                    DigestAlgorithms = new List<DigestAlgorithm>(spec.DigestAlgorithms)
                };

                // Timestamp tokens are trusted through the same arbitrator as the signer.
                spec.SignerSpecs.CmsSignatureTimestampPolicy.AddTrustArbitrator(arbitrator);
            }
        }

        /// <summary>
        /// Policies published by ICP-Brasil for PAdES documents.
        /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
        /// </summary>
        public static class PkiBrazil
        {
            /// <summary>
            /// Years up to and including 2018 trust roots V2 and V5, and later years trust V5 and
            /// V12. V5 is in both sets, so chains ending at it validate under either generation.
            /// The getters below pass only 2018 or 2025.
            /// </summary>
            private static ITrustArbitrator getBrazilTrustedRoots(int year)
            {
                if (year <= 2018)
                {
                    return new TrustedRoots(
                        CoreCertificateStore.GetIcpBrasilRootV2(),
                        CoreCertificateStore.GetIcpBrasilRootV5());
                }
                else
                {
                    return new TrustedRoots(
                        CoreCertificateStore.GetIcpBrasilRootV5(),
                        CoreCertificateStore.GetIcpBrasilRootV12());
                }
            }

            /// <summary>
            /// Both year branches currently return SHA256WithRSA and SHA512WithRSA. Each call
            /// returns a new list, so one policy's list is never shared with another policy.
            /// </summary>
            private static List<SignatureAlgorithm> getSignatureAlgorithms(int year)
            {
                if (year <= 2018)
                {
                    return new List<SignatureAlgorithm>
                    {
                        SignatureAlgorithm.SHA256WithRSA,
                        SignatureAlgorithm.SHA512WithRSA
                    };
                }
                else
                {
                    return new List<SignatureAlgorithm>
                    {
                        SignatureAlgorithm.SHA256WithRSA,
                        SignatureAlgorithm.SHA512WithRSA
                    };
                }
            }

            /// <summary>
            /// Shared base for all ICP-Brasil policies. Each versioned getter then sets the signing
            /// period, policy identity and the LTV settings specific to that version. By default it
            /// requires a policy identifier and a CMS signature timestamp.
            /// </summary>
            private static PadesPolicySpec getCommon(int year)
            {
                var spec = new PadesPolicySpec();

                var arbitrator = getBrazilTrustedRoots(year);
                var sigAlgs = getSignatureAlgorithms(year);
                // The digest list is derived from the signature algorithms in the same order. For
                // example, SHA256WithRSA and SHA512WithRSA give SHA-256 and SHA-512. Two signature
                // algorithms with the same digest would list that digest twice.
                var digestAlgs = sigAlgs.Select(alg => alg.DigestAlgorithm).ToList();

                // The same list instances are assigned to the policy, the CMS timestamp policy and
                // the stamper timestamp spec, so changing one of them changes all three.
                spec.DigestAlgorithms = digestAlgs;
                spec.SignatureAlgorithms = sigAlgs;

                // PAdES-ESIC documents must have this extension
                spec.Extensions.Add(PdfDeveloperExtension.EsicLevel2);

                // signer spec
                spec.SignerSpecs.AttributeGeneration = new SignerSpecs.AttributeGenerationSpec()
                {
                    IncludeSignaturePolicyIdentifier = true,
                    CmsSignatureTimestamp = GenerationRequirementLevels.Must
                };


                // LTV
                spec.SignerSpecs.AttributeGeneration.EnableLtv = false;

                // Use PAdES
                spec.SignerSpecs.AttributeGeneration.Filter = PadesFilters.PbadPades;
                // Filter and SubFilter are set together so the signature dictionary names the
                // PAdES handler on both entries.
                spec.SignerSpecs.AttributeGeneration.SubFilter = PadesSubFilters.PbadPades;
                // Add M attribute to the signature dictionaries
                spec.SignerSpecs.AttributeGeneration.IncludeSigningDateM = true;

                // Signature Policy: we set URI only type of qualifier to avoid conflicts with the URI that may be embedded in the signature policy document
                spec.SignerSpecs.AttributeGeneration.SignaturePolicyQualifiers = CadesPolicySpec.SignaturePolicyQualifiers.Uri;
                // This replaces the validation spec as a whole, so only the policy identifier and
                // the CMS timestamp are set here. Every other item keeps the default of a new
                // AttributeValidationSpec.
                spec.SignerSpecs.AttributeValidation = new SignerSpecs.AttributeValidationSpec()
                {
                    // PAdES requires the policy and CAdES-T
                    SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
                    CmsSignatureTimestamp = ValidationRequirementLevels.Must
                };

                // hosts
                spec.AddTrustArbitrator(arbitrator);

                // the timestamp policy
                spec.SignerSpecs.CmsSignatureTimestampPolicy = new CadesPolicySpec()
                {
                    AttributeValidation = new CadesPolicySpec.AttributeValidationSpec()
                    {
                        // PAdES requirements
                        SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                        SigningTime = ValidationRequirementLevels.MustNot,
                        SignatureTimestamp = ValidationRequirementLevels.MustNot,
                        CompleteCertificateReferences = ValidationRequirementLevels.MustNot,
                        CompleteRevocationReferences = ValidationRequirementLevels.MustNot,
                        CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                        CertificateValues = ValidationRequirementLevels.MustNot,
                        RevocationValues = ValidationRequirementLevels.MustNot,
                        ArchiveTimestamp = ValidationRequirementLevels.MustNot,
                        CertCrlsReferencesTimestamp = ValidationRequirementLevels.MustNot
                    },
                    AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec(),
                };
                // The CMS timestamp policy accepts exactly the algorithms of the main policy,
                // through shared list references.
                spec.SignerSpecs.CmsSignatureTimestampPolicy.DigestAlgorithms = digestAlgs;
                spec.SignerSpecs.CmsSignatureTimestampPolicy.SignatureAlgorithms = sigAlgs;
                spec.SignerSpecs.CmsSignatureTimestampPolicy.AddTrustArbitrator(arbitrator);


                // stamper spec
                spec.StamperSpecs = new StamperSpecs();
                // The stamper may add LTV data later. The Completa policies and the Arquivamento
                // policies from v1.1 onward switch this off because their signatures already carry
                // that data.
                spec.StamperSpecs.EnableLtv = true;
                spec.StamperSpecs.TimestampValidationSpec = new CadesPolicySpec()
                {
                    AttributeValidation = new CadesPolicySpec.AttributeValidationSpec()
                    {
                        ArchiveTimestamp = ValidationRequirementLevels.MustNot,
                        CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                        CertCrlsReferencesTimestamp = ValidationRequirementLevels.MustNot,
                        CertificateValues = ValidationRequirementLevels.MustNot,
                        CompleteCertificateReferences = ValidationRequirementLevels.MustNot,
                        CompleteRevocationReferences = ValidationRequirementLevels.MustNot,
                        RevocationValues = ValidationRequirementLevels.MustNot,
                        SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                        SignatureTimestamp = ValidationRequirementLevels.MustNot,
                        SigningTime = ValidationRequirementLevels.MustNot,
                        SigningCertificateAttribute = ValidationRequirementLevels.Must
                    },
                    RevocationDate = spec.RevocationDate,
                    SigningPeriodStart = spec.SigningPeriodStart,
                    SigningPeriodEnd = spec.SigningPeriodEnd
                };
                spec.StamperSpecs.TimestampValidationSpec.DigestAlgorithms = digestAlgs;
                spec.StamperSpecs.TimestampValidationSpec.SignatureAlgorithms = sigAlgs;
                spec.StamperSpecs.TimestampValidationSpec.AddTrustArbitrator(arbitrator);

                return spec;
            }


            /// <summary>
            /// VRI and certificates must be present in the DSS. CRLs and OCSP responses are each
            /// optional, because either one can supply revocation status. Each call returns a new
            /// dictionary, so callers can add entries without affecting other policies.
            /// </summary>
            private static Dictionary<PadesDssEntries, ValidationRequirementLevels> createCommonDssValidation()
            {
                return new Dictionary<PadesDssEntries, ValidationRequirementLevels>
                {
                    { PadesDssEntries.Vri, ValidationRequirementLevels.Must },
                    { PadesDssEntries.Certs, ValidationRequirementLevels.Must },
                    { PadesDssEntries.Crls, ValidationRequirementLevels.May },
                    { PadesDssEntries.Ocsps, ValidationRequirementLevels.May },
                };
            }

            /// <summary>
            /// Archiving adds the policy, LPA artifact and LPA signature entries on top of the
            /// common set. Dictionary.Add throws on a key that is already present, so these keys
            /// must stay out of createCommonDssValidation.
            /// </summary>
            private static Dictionary<PadesDssEntries, ValidationRequirementLevels> createCommonArquivamentoDssValidation()
            {
                var dict = createCommonDssValidation();
                dict.Add(PadesDssEntries.PbadPolicyArtifacts, ValidationRequirementLevels.Must);
                dict.Add(PadesDssEntries.PbadLpaArtifacts, ValidationRequirementLevels.Must);
                dict.Add(PadesDssEntries.PbadLpaSignatures, ValidationRequirementLevels.Must);
                return dict;
            }

            /// <summary>
            /// Same pattern as for the DSS: the archiving VRI entries must not already exist in the
            /// common VRI set, or Add throws.
            /// </summary>
            private static Dictionary<PadesVriEntries, ValidationRequirementLevels> createCommonArquivamentoVriValidation()
            {
                var dict = createCommonVriValidation();
                dict.Add(PadesVriEntries.PbadPolicyArtifact, ValidationRequirementLevels.Must);
                dict.Add(PadesVriEntries.PbadLpaArtifact, ValidationRequirementLevels.Must);
                dict.Add(PadesVriEntries.PbadLpaSignature, ValidationRequirementLevels.Must);
                return dict;
            }

            /// <summary>
            /// Each VRI must reference its certificate. CRL and OCSP references are optional, for
            /// the same reason as in the DSS.
            /// </summary>
            private static Dictionary<PadesVriEntries, ValidationRequirementLevels> createCommonVriValidation()
            {
                return new Dictionary<PadesVriEntries, ValidationRequirementLevels>
                {
                    { PadesVriEntries.Cert, ValidationRequirementLevels.Must },
                    { PadesVriEntries.Crl, ValidationRequirementLevels.May },
                    { PadesVriEntries.Ocsp, ValidationRequirementLevels.May },
                };
            }



            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Basica AD-RB v1.0.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital Padrão PAdES AD-RB com Timestamp das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrBasicaV10()
            {
                // Basica versions up to 1.1 use the root set for 2018, and versions 1.2 onward use
                // the set for later years.
                var spec = getCommon(2018);

                // DateTimeOffset.Parse reads these strings with the current culture, and since no
                // offset is given it applies the local offset. The resulting instant therefore
                // depends on the machine settings.
                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:27:28 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                // The basic AD-RB policy drops the CMS timestamp that getCommon requires. It stops
                // generating one and accepts signatures either with or without it.
                spec.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp = GenerationRequirementLevels.DontInclude;
                spec.SignerSpecs.AttributeValidation.CmsSignatureTimestamp = ValidationRequirementLevels.May;

                // The OID, URI and digest together identify the signature policy document. The
                // digest is declared as SHA-256 of that document and must match the published
                // bytes exactly.
                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrBasicaV10;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB_v1_0.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("74 91 BA E4 17 3F 3C 5F C1 CC 33 EE 89 43 D9 71 EC 5B 7F 7B 8A 52 80 E0 20 99 27 EA DB F6 43")
                );

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Basica AD-RB v1.1.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital Padrão PAdES AD-RB com Timestamp das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrBasicaV11()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp = GenerationRequirementLevels.DontInclude;
                spec.SignerSpecs.AttributeValidation.CmsSignatureTimestamp = ValidationRequirementLevels.May;

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrBasicaV11;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB_v1_1.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("90 10 EE 41 24 89 33 B9 DE 79 C7 7E F9 FB E2 B5 DE B1 CC 74 32 EE 20 74 FB 6F 51 F9 43 4A CD")
                );

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Basica AD-RB v1.2.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital Padrão PAdES AD-RB com Timestamp das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            public static PadesPolicySpec GetAdrBasicaV12()
            {
                var spec = getCommon(2025);

                // These strings use 24-hour time without AM or PM, unlike the other versions. They
                // are still parsed with the current culture and local offset.
                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 08:30:31");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 18:29:54");

                spec.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp = GenerationRequirementLevels.DontInclude;
                spec.SignerSpecs.AttributeValidation.CmsSignatureTimestamp = ValidationRequirementLevels.May;

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrBasicaV12;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB_v1_2.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("ac 91 c8 f2 c0 22 b2 dc bc e8 99 04 52 5b 5a ff 8a 3f 79 84 50 f0 7c f1 4e 89 2d d7 f4 8e 89 08")
                );

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Basica AD-RB v1.3.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital Padrão PAdES AD-RB com Timestamp das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrBasicaV13()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 10:31:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 6:29:54 PM");

                spec.SignerSpecs.AttributeGeneration.CmsSignatureTimestamp = GenerationRequirementLevels.DontInclude;
                spec.SignerSpecs.AttributeValidation.CmsSignatureTimestamp = ValidationRequirementLevels.May;

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrBasicaV13;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB_v1_3.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("82 AC 50 AC 64 A6 25 06 4C 0D FA 72 E5 93 08 79 6C 9F B0 51 1F 57 D4 DE AA F9 B7 26 0D C3 1D 3C")
                );

                return spec;
            }


            /// <summary>
            /// Gets the PAdES policy Assinatura Digital com Certificação do Tempo AD-TB v1.0.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Certificação das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrTempoV10()
            {
                // The Tempo policies keep the CMS timestamp that getCommon requires. That
                // timestamp is what separates AD-TB from AD-RB.
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:27:28 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrTempoV10;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_TB_v1_0.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("44 4e 33 e5 b0 76 f6 3a 31 d3 fe f9 f2 93 81 44 3d 8c 52 22 12 a4 f3 a6 14 4a c0 c0 19 04 1a")
                );

                // the signer: enable LTV entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital com Certificação do Tempo AD-TB v1.1.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Certificação das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrTempoV11()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrTempoV11;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_TB_v1_1.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("F8 71 16 FE 33 2B 6A 22 A8 FA 7B 00 1A B1 BC B9 BA 94 D8 89 63 C4 2D C1 02 F2 F5 E3 4B BB 50 7C")
                );

                // the signer: enable LTV entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital com Certificação do Tempo AD-TB v1.2.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Certificação das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            public static PadesPolicySpec GetAdrTempoV12()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 08:30:31");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 18:29:54");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrTempoV12;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_TB_v1_2.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("1b7c3256901a9c68c99f701e977de2a7a11b0f7cb5ae9f1115d1aa4b15055b6d")
                );

                // the signer: enable LTV entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital com Certificação do Tempo AD-TB v1.3.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Certificação das Autoridades de Carimbo do Tempo da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrTempoV13()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 10:31:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 6:29:54 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrTempoV13;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_TB_v1_3.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA512,
                    PkiUtil.DecodeHexString("95288ca4b8f9a5a39c637a3a13afcb9b406e55c399ab211235fcabc53e4e67acbb09274f6b38482c0cc7a0383d7a732b3ff4a7a2c46098b814e8800f43f6ffb2")
                );

                // the signer: enable LTV entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                return spec;
            }



            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Completa AD-RT v1.0 (revoked).
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            internal static PadesPolicySpec GetAdrCompletaV10()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:27:28 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                // Completa signatures add the PBAD level 1 extension next to the ESIC extension
                // from getCommon.
                spec.Extensions.Add(PdfDeveloperExtension.PbadLevel1);

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrCompletaV10;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RT_v1_0.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("36b71e2c1f412e8b2440a240ad14b775c32f029d00eea7219fe55c7893310ac2")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // requiring VRI and DSS entries since we consider all possible data unavailable at time of signature
                spec.SignerSpecs.AttributeValidation.Vri = createCommonVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Completa AD-RT v1.1.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrCompletaV11()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.Extensions.Add(PdfDeveloperExtension.PbadLevel1);

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrCompletaV11;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RT_v1_1.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("e8157d91ee9e513bc598679da9083a9ab788e9db133acb720792880914f6facb")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // requiring VRI and DSS entries since we consider all possible data unavailable at time of signature
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeValidation.Vri = createCommonVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Completa AD-RT v1.2.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrCompletaV12()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.Extensions.Add(PdfDeveloperExtension.PbadLevel1);

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrCompletaV12;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RT_v1_2.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("f6791e54fce57690a0a2aeca37c39f3ac468200aa4780e9009bf13bb99c1c083")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // requiring VRI and DSS entries since we consider all possible data unavailable at time of signature
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeValidation.Vri = createCommonVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Completa AD-RT v1.3 (revoked).
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            internal static PadesPolicySpec GetAdrCompletaV13()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 08:30:31");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 18:29:54");

                spec.Extensions.Add(PdfDeveloperExtension.PbadLevel1);

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrCompletaV13;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RT_v1_3.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("45863717b3826ede23ddd01e673b0e8baa46b64964dd4161acdd14f9cd231258")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // requiring VRI and DSS entries since we consider all possible data unavailable at time of signature
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeValidation.Vri = createCommonVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital Completa AD-RT v1.4.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrCompletaV14()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 10:31:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 6:29:54 PM");

                spec.Extensions.Add(PdfDeveloperExtension.PbadLevel1);

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrCompletaV14;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RT_v1_4.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("376406b1c3f3feb569f13f8a9dff95477db3cbe817262aef610459815163df94")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // requiring VRI and DSS entries since we consider all possible data unavailable at time of signature
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeValidation.Vri = createCommonVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }



            /// <summary>
            /// Gets the PAdES policy Assinatura Digital de Arquivamento AD-RA v1.0 (revoked).
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital de Arquivamento com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            internal static PadesPolicySpec GetAdrArquivamentoV10()
            {
                // Version 1.0 sets validation requirements but no generation of extra VRI entries
                // or document timestamp, and leaves stamper LTV enabled as in getCommon.
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:27:28 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrArquivamentoV10;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RA_v1_0.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("E1 52 E1 82 43 E3 BA 24 BF 82 8D 04 D1 30 DF 5F 48 30 D6 9F A2 32 BD C7 0C 11 AC 34 DA 24 1D FF")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // the signer: requiring DSS and VRI etc
                spec.SignerSpecs.AttributeValidation.Vri = createCommonArquivamentoVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonArquivamentoDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital de Arquivamento AD-RA v1.1.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital de Arquivamento com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            internal static PadesPolicySpec GetAdrArquivamentoV11()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrArquivamentoV11;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RA_v1_1.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("8a fa 6d 1f 3b e9 0d 88 25 d1 94 fa 70 8f 98 f6 79 00 ae ec ac 94 6a 52 da 7b ae 30 62 94 8a 20")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // the signer: requiring DSS and VRI etc
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                // These three custom VRI entries use exactly the keys that
                // createCommonArquivamentoVriValidation marks as required. Removing or renaming
                // one makes signatures produced by this policy fail its own validation.
                spec.SignerSpecs.AttributeGeneration.ExtraVriEntries = new List<VriCustomEntry>
                {
                    new VriCustomEntry
                    {
                        // referência à Política de Arquivamento do ITI
                        Name = PadesVriEntries.PbadPolicyArtifact,
                        Value = PkiBrazilPoliciesRepository.PaPadesAdrArquivamentoV11
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de hash SHA-256
                        Name = PadesVriEntries.PbadLpaArtifact,
                        Value = PkiBrazilPoliciesRepository.LpaPades_20250115
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de SHA-256 codificada em base64
                        Name = PadesVriEntries.PbadLpaSignature,
                        Value = PkiBrazilPoliciesRepository.LpaPadesSignature_20250115
                    }
                };
                spec.SignerSpecs.AttributeValidation.Vri = createCommonArquivamentoVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonArquivamentoDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital de Arquivamento AD-RA v1.2.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital de Arquivamento com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrArquivamentoV12()
            {
                var spec = getCommon(2018);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2021/07/10 10:28:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2021/07/10 6:20:59 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrArquivamentoV12;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RA_v1_2.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("9c b3 a1 4e b5 53 8f 1c 94 d8 24 9f 4b b4 c6 ae 8f 21 cc ef 45 b8 e4 07 d1 52 0c 5c 25 d2 7c 70")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // the signer: requiring DSS and VRI etc
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeGeneration.ExtraVriEntries = new List<VriCustomEntry>
                {
                    new VriCustomEntry
                    {
                        // referência à Política de Arquivamento do ITI
                        Name = PadesVriEntries.PbadPolicyArtifact,
                        Value = PkiBrazilPoliciesRepository.PaPadesAdrArquivamentoV12
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de hash SHA-256
                        Name = PadesVriEntries.PbadLpaArtifact,
                        Value = PkiBrazilPoliciesRepository.LpaPades_20250115
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de SHA-256 codificada em base64
                        Name = PadesVriEntries.PbadLpaSignature,
                        Value = PkiBrazilPoliciesRepository.LpaPadesSignature_20250115
                    }
                };
                spec.SignerSpecs.AttributeValidation.Vri = createCommonArquivamentoVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonArquivamentoDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital de Arquivamento AD-RA v1.3 (revoked).
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital de Arquivamento com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            [Obsolete("This policy is currently revoked. Please use the policy latest version")]
            internal static PadesPolicySpec GetAdrArquivamentoV13()
            {
                // From version 1.3 onward the policy uses the root set for later years and the
                // newer LPA pair.
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 08:30:31");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 18:29:54");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrArquivamentoV13;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RA_v1_3.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("b19f271efae30c4fb516ebdaed19d1599d97b251a95bdeb40fd19b445ccdad61")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // the signer: requiring DSS and VRI etc
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeGeneration.ExtraVriEntries = new List<VriCustomEntry>
                {
                    new VriCustomEntry
                    {
                        // referência à Política de Arquivamento do ITI
                        Name = PadesVriEntries.PbadPolicyArtifact,
                        Value = PkiBrazilPoliciesRepository.PaPadesAdrArquivamentoV13
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de hash SHA-256
                        Name = PadesVriEntries.PbadLpaArtifact,
                        Value = PkiBrazilPoliciesRepository.LpaPades_20250723
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de SHA-256 codificada em base64
                        Name = PadesVriEntries.PbadLpaSignature,
                        Value = PkiBrazilPoliciesRepository.LpaPadesSignature_20250723
                    }
                };
                spec.SignerSpecs.AttributeValidation.Vri = createCommonArquivamentoVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonArquivamentoDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }

            /// <summary>
            /// Gets the PAdES policy Assinatura Digital de Arquivamento AD-RA v1.4.
            /// </summary>
            /// <remarks>
            /// PAdES policies published by Brazil's ICP.
            /// <para/>
            /// Assinatura Digital de Arquivamento com Referências de Validação das Autoridades Certificadoras da ICP-Brasil.
            /// <seealso href="http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RB.pdf">Manual de Adoção de Assinaturas Digitais no Padrão ICP-Brasil (in Portuguese)</seealso>
            /// </remarks>
            public static PadesPolicySpec GetAdrArquivamentoV14()
            {
                var spec = getCommon(2025);

                spec.SigningPeriodStart = DateTimeOffset.Parse("2025/07/10 10:31:12 AM");
                spec.SigningPeriodEnd = DateTimeOffset.Parse("2025/07/10 6:29:54 PM");

                spec.SignerSpecs.PolicyOid = Oids.IcpBrasil.PadesAdrArquivamentoV14;
                spec.SignerSpecs.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_PAdES_AD_RA_v1_4.der");
                spec.SignerSpecs.PolicyDigest = new DigestAlgorithmAndValue(
                    DigestAlgorithm.SHA256,
                    PkiUtil.DecodeHexString("3badb13ef26120921fd37a79bc218fd4974b36235d546204d4549d7b1cce791d")
                );

                // LTV enable entries
                spec.SignerSpecs.AttributeGeneration.EnableLtv = true;

                // the signer: requiring DSS and VRI etc
                spec.SignerSpecs.AttributeGeneration.DocumentTimestamp = GenerationRequirementLevels.Must;
                spec.SignerSpecs.AttributeGeneration.ExtraVriEntries = new List<VriCustomEntry>
                {
                    new VriCustomEntry
                    {
                        // referência à Política de Arquivamento do ITI
                        Name = PadesVriEntries.PbadPolicyArtifact,
                        Value = PkiBrazilPoliciesRepository.PaPadesAdrArquivamentoV14
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de hash SHA-256
                        Name = PadesVriEntries.PbadLpaArtifact,
                        Value = PkiBrazilPoliciesRepository.LpaPades_20250723
                    },
                    new VriCustomEntry
                    {
                        // referência à LPA PAdES de SHA-256 codificada em base64
                        Name = PadesVriEntries.PbadLpaSignature,
                        Value = PkiBrazilPoliciesRepository.LpaPadesSignature_20250723
                    }
                };
                spec.SignerSpecs.AttributeValidation.Vri = createCommonArquivamentoVriValidation();
                spec.SignerSpecs.AttributeValidation.Dss = createCommonArquivamentoDssValidation();
                spec.SignerSpecs.AttributeValidation.DocumentTimestamp = ValidationRequirementLevels.Must;

                // no more extensions now that we added all LTV data
                spec.StamperSpecs.EnableLtv = false;

                return spec;
            }
        }
    }
}
