/*
 * Turns a caller's SignaturePolicy into the policy objects that Melsano.Pki uses for PDF, CMS and
 * XML signatures. The result is either a mapper that builds a spec for each signer certificate, or
 * a ready list of specs for validation. Each public entry point has two overloads: one takes a
 * SecurityContext, reduces it to a trust arbitrator and delegates to the other. The other picks a
 * base mapper or spec list by the policy's EffectiveId, checks what that branch requires, then
 * layers per-request settings on top. For mappers a private wrapper applies those settings each
 * time GetPolicy runs; for spec lists they are applied to every spec before returning.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.TelreTo.Api;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes {
    /// <summary>
    /// Maps a requested standard policy id to a Melsano.Pki policy mapper or spec list for PAdES,
    /// CAdES and XML. Unknown ids throw InvalidSignaturePolicyId; missing arbitrators or timestamp
    /// plans throw only for the policies that need them.
    /// </summary>
    public class SignaturePolicyMapping {

        /// <summary>
        /// Overload for callers holding a SecurityContext. A null context becomes a null arbitrator
        /// here, which the other overload then replaces with the one from
        /// signaturePolicy.EffectiveSecurityContext, if there is one.
        /// </summary>
        public static IPadesPolicyMapper GetPadesPolicy(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options,
            bool isValidation = false)
        {
            return GetPadesPolicy(signaturePolicy, securityContext?.GetTrustArbitrator(), options, isValidation);
        }
        /// <summary>
        /// Builds a PAdES mapper in two layers: the branch for the policy id picks an inner mapper,
        /// and the returned PadesPolicyMapperWrapper adds the arbitrator, signature-timestamp and
        /// revocation settings. signaturePolicy must not be null, since EffectiveId is read without
        /// a check. isValidation matters only for the AdobeReader id, which is refused as unknown
        /// unless isValidation is true.
        /// </summary>
        public static IPadesPolicyMapper GetPadesPolicy(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options,
            bool isValidation = false)
        {
            // Left unassigned on purpose: C# definite assignment forces every non-throwing branch
            // below to set both flags, so a new branch that forgets one will not compile.
            bool requiresSecurityContext, requiresTimestampPlan;
            IPadesPolicyMapper policyMapper;
            // Starts false so a branch can leave it alone; it ends up as the outer wrapper's
            // FillSignatureTimestampPolicy.
            bool includeRevocationValuesInSignatureTimestamp = false;
            var policyId = signaturePolicy.EffectiveId;
            // An explicit arbitrator wins. Only when none was passed is the policy's own security
            // context consulted, and that can also yield null.
            if (trustArbitrator == null) {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            // Ids are compared one by one in this order, and the first match fixes the mapper and
            // the requirements. Basic builds a spec from PadesPolicySpec.GetBasic on each
            // GetPolicy call and needs an arbitrator, because the spec gets no trust source from
            // this file otherwise.
            if (policyId == StandardPadesSignaturePolicies.Basic) {
                policyMapper = new StaticPadesPolicyMapper(() => PadesPolicySpec.GetBasic());
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
                includeRevocationValuesInSignatureTimestamp = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.BasicWithoutLtv) {
                // An extra wrapper layer used only to force LTV off. At GetPolicy time this inner
                // wrapper runs first, then the outer wrapper built at the end of the method edits
                // the same spec.
                policyMapper = new PadesPolicyMapperWrapper(PadesPoliciesForGeneration.GetPadesBasic()) {
                    EnableLtv = false
                };
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
                includeRevocationValuesInSignatureTimestamp = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrBasica) {
                // The PkiBrazil branches need no security context, because their factories are
                // used as they are or are given TrustArbitrators.PkiBrazil. If the caller does
                // supply an arbitrator, the outer wrapper still clears the spec's arbitrators and
                // adds that one.
                policyMapper = PadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrTempo) {
                policyMapper = PadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts) {
                policyMapper = PadesPoliciesForGeneration.GetPadesBasic(TrustArbitrators.PkiBrazil);
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
                includeRevocationValuesInSignatureTimestamp = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts) {
                policyMapper = PadesPoliciesForGeneration.GetPadesT(TrustArbitrators.PkiBrazil);
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (isValidation && policyId == StandardPadesSignaturePolicies.AdobeReader) {
                policyMapper = new PadesPolicyMapperWrapper(PadesPoliciesForGeneration.GetPadesBasic()) {
                    IgnoreRequiredAttributesMissing = true,
                    IgnoreUnknownAttributesPresent = true,
                    IgnoreForbiddenAttributesPresent = true,
                    TrustAllAlgorithms = true
                };
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
                includeRevocationValuesInSignatureTimestamp = true;
            }
            else {
                // Any id not listed above ends here with InvalidSignaturePolicyId, before any
                // requirement is checked.
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            // Checks run after the branch, security context first. For example, Basic with no
            // arbitrator and no plan fails here with SecurityContextRequired. AdrTempo in the same
            // state passes this check and fails below with TimestampPlanRequired.
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            // Only the presence of EffectiveTimestampPlan is checked; the plan itself is not
            // passed to the mapper in this method.
            if (requiresTimestampPlan && signaturePolicy.EffectiveTimestampPlan == null) {
                throw TelreToException.Create(ErrorCodes.TimestampPlanRequired, "The signature policy {0} requires a timestamp plan", policyId);
            }
            // Every successful path returns this outer wrapper, so arbitrator replacement and the
            // revocation option apply to all PAdES policies. A null options object leaves
            // IgnoreRevocationStatusUnknown false because of the == true comparison.
            var wrapper = new PadesPolicyMapperWrapper(policyMapper) {
                TrustArbitrator = trustArbitrator,
                FillSignatureTimestampPolicy = includeRevocationValuesInSignatureTimestamp,
                IgnoreRevocationStatusUnknown = options?.IgnoreRevocationStatusUnknown == true
            };
            return wrapper;
        }

        /// <summary>
        /// SecurityContext overload of the explicit-policy lookup below; a null context is passed
        /// on as a null arbitrator.
        /// </summary>
        public static List<PadesPolicySpec> GetPadesAcceptablePolicies(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options)
        {
            return GetPadesAcceptableExplicitPolicies(signaturePolicy, securityContext?.GetTrustArbitrator(), options);
        }
        /// <summary>
        /// Returns the explicit PAdES policy specs that a validated signature may claim. Only the
        /// PkiBrazil AdrBasica and AdrTempo ids yield a list, each with a single V10 spec. The
        /// other known ids are implicit policies and are refused with
        /// CannotUseImplicitPolicyAsExplicit, and unknown ids throw InvalidSignaturePolicyId.
        /// </summary>
        public static List<PadesPolicySpec> GetPadesAcceptableExplicitPolicies(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options)
        {
            List<PadesPolicySpec> policySpecs = null;
            bool requiresSecurityContext = false, isImplicitPolicy = false;
            Guid policyId = signaturePolicy.EffectiveId;
            if (trustArbitrator == null) {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            // Implicit ids only set a flag in this chain, so an unknown id is still reported as
            // unknown first; the implicit-policy throw comes after the chain.
            if (policyId == StandardPadesSignaturePolicies.Basic) {
                isImplicitPolicy = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrBasica) {
                policySpecs = new List<PadesPolicySpec> {
                    PadesPolicySpec.PkiBrazil.GetAdrBasicaV10()
                };
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.AdrTempo) {
                policySpecs = new List<PadesPolicySpec> {
                    PadesPolicySpec.PkiBrazil.GetAdrTempoV10()
                };
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.BasicWithPkiBrazilCerts) {
                isImplicitPolicy = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.PkiBrazil.PadesTWithPkiBrazilCerts) {
                isImplicitPolicy = true;
            }
            else if (policyId == StandardPadesSignaturePolicies.AdobeReader) {
                isImplicitPolicy = true;
            }
            else {
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            // policySpecs is still null for implicit ids, so this throw must stay ahead of the
            // ForEach calls below.
            if (isImplicitPolicy) {
                throw TelreToException.Create(ErrorCodes.CannotUseImplicitPolicyAsExplicit,
                    "The signature policy {0} cannot be used as one of the AcceptableExplicitPolicies because it is an implicit policy",
                    policyId);
            }
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            // Edits each spec in the list in place: its arbitrators are cleared and the one
            // resolved above is added. With no arbitrator, the specs keep whatever the factory
            // gave them.
            if (trustArbitrator != null) {
                policySpecs.ForEach(s => {
                    s.ClearTrustArbitrators(true);
                    s.AddTrustArbitrator(trustArbitrator, true);
                });
            }
            // Downgrades an unknown revocation status to an ignored item on every spec, only when
            // options is non-null and its flag is true.
            if (options?.IgnoreRevocationStatusUnknown == true) {
                policySpecs.ForEach(s => s.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored));
            }
            return policySpecs;
        }

        /// <summary>
        /// Adapts a factory delegate to IPadesPolicyMapper. The certificate is ignored, and the
        /// delegate runs on every GetPolicy call. Each call therefore gets whatever the factory
        /// returns at that time, not a spec cached by this class.
        /// </summary>
        private class StaticPadesPolicyMapper : IPadesPolicyMapper
        {
            private Func<PadesPolicySpec> getter;

            public StaticPadesPolicyMapper(Func<PadesPolicySpec> getter)
            {
                this.getter = getter;
            }
            
            public PadesPolicySpec GetPolicy(PKCertificate certificate)
            {
                return getter();
            }
        }

        /// <summary>
        /// Decorator that asks the inner mapper for a spec and then edits it in a fixed order
        /// according to its settings. TrustArbitrator, IgnoreRevocationStatusUnknown and the
        /// relaxing flags read in GetPolicy come from BasePolicyMapperWrapper. Only the inner
        /// mapper, FillSignatureTimestampPolicy and EnableLtv are declared here.
        /// </summary>
        private class PadesPolicyMapperWrapper : BasePolicyMapperWrapper, IPadesPolicyMapper
        {
            public IPadesPolicyMapper PolicyMapper { get; set; }

            /// <summary>
            /// When true, GetPolicy sets the signer's CMS signature-timestamp policy to a CAdES-BES
            /// spec built from this PAdES spec.
            /// </summary>
            public bool FillSignatureTimestampPolicy { get; set; }
            
            /// <summary>
            /// Nullable so that null leaves the inner spec's LTV setting untouched; only an
            /// explicit true or false overwrites it.
            /// </summary>
            public bool? EnableLtv { get; set; }

            public PadesPolicyMapperWrapper(IPadesPolicyMapper policyMapper)
            {
                this.PolicyMapper = policyMapper;
            }

            /// <summary>
            /// Each call fetches a result from the inner mapper and applies the enabled edits. With
            /// nested wrappers the innermost edits therefore come first, and an outer wrapper can
            /// overwrite them.
            /// </summary>
            public PadesPolicySpec GetPolicy(PKCertificate certificate)
            {
                var spec = PolicyMapper.GetPolicy(certificate);
                // Replaces rather than adds: the spec's existing arbitrators are cleared before
                // this one is added.
                if (TrustArbitrator != null) {
                    spec.ClearTrustArbitrators();
                    spec.AddTrustArbitrator(TrustArbitrator);
                }
                // Runs after the arbitrator swap, so the spec passed to GetCadesBes already
                // carries the new arbitrator.
                if (FillSignatureTimestampPolicy) {
                    spec.SignerSpecs.CmsSignatureTimestampPolicy = CadesPolicySpec.GetCadesBes(spec);
                }
                if (IgnoreRevocationStatusUnknown) {
                    spec.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored);
                }
                // In the AdobeReader path, this block and the next two turn missing mandatory,
                // unknown and forbidden attributes into ignored items, and stop checking the
                // signing-certificate attribute.
                if (IgnoreRequiredAttributesMissing) {
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonCmsSignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonUnsignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    spec.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.NoCheck;
                }
                if (IgnoreUnknownAttributesPresent) {
                    spec.SetFailureLevel(ValidationItemTypes.UnknownSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.UnknownUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                // Unlike the CAdES wrapper, this block also stops checking the CMS signing-time
                // attribute.
                if (IgnoreForbiddenAttributesPresent) {
                    spec.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.NoCheck;
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                // Appends every known digest and signature algorithm to the spec's accepted lists;
                // it does not reorder or filter what was already there.
                if (TrustAllAlgorithms) {
                    spec.DigestAlgorithms.AddRange(Util.AllDigestAlgorithms);
                    spec.SignatureAlgorithms.AddRange(Util.AllSignatureAlgorithms);
                }
                // The BasicWithoutLtv branch sets this to false. The outer wrapper leaves it null,
                // so it does not undo that setting.
                if (EnableLtv != null) {
                    spec.SignerSpecs.AttributeGeneration.EnableLtv = EnableLtv.Value;
                }
                return spec;
            }
        }


        /// <summary>
        /// SecurityContext overload; a null context becomes a null arbitrator and the fallback
        /// happens in the overload below.
        /// </summary>
        public static ICadesPolicyMapper GetCadesPolicy(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options)
        {
            return GetCadesPolicy(signaturePolicy, securityContext?.GetTrustArbitrator(), options);
        }
        /// <summary>
        /// Builds a CAdES mapper the same way as GetPadesPolicy: the branch for the id picks an
        /// inner mapper and its requirements, the checks follow, and a CustomCadesPolicyMapper
        /// wraps the result. There is no isValidation switch here, so the permissive CmsPermissive
        /// id is always available.
        /// </summary>
        public static ICadesPolicyMapper GetCadesPolicy(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options)
        {
            bool requiresSecurityContext, requiresTimestampPlan;
            ICadesPolicyMapper policyMapper;
            bool includeRevocationValuesInSignatureTimestamp = false;
            var policyId = signaturePolicy.EffectiveId;
            if (trustArbitrator == null)
            {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            // CadesBes and the signing-time variant build their spec inside a delegate, so every
            // GetPolicy call starts from a GetCadesBes result.
            if (policyId == StandardCadesSignaturePolicies.CadesBes) {
                policyMapper = new StaticCadesPolicyMapper(() => CadesPolicySpec.GetCadesBes());
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardCadesSignaturePolicies.CadesBesWithSigningTimeAndNoCrls)
            {
                // On the spec the delegate returns, forces a signing-time attribute and leaves
                // CRLs out of the SignedData.
                policyMapper = new StaticCadesPolicyMapper(() => {
                    var spec = CadesPolicySpec.GetCadesBes();
                    spec.AttributeGeneration.IncludeSigningTime = true;
                    spec.AttributeGeneration.IncludeCrlsInSignedData = false;
                    return spec;
                });
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardCadesSignaturePolicies.CmsPermissive) {
                // Permissive CMS policy: a basic generation mapper wrapped to ignore missing,
                // unknown and forbidden attributes and to accept every algorithm. Like the other
                // generic ids, it needs an arbitrator.
                policyMapper = new CustomCadesPolicyMapper(CadesPoliciesForGeneration.GetCadesBasic()) {
                    IgnoreRequiredAttributesMissing = true,
                    IgnoreUnknownAttributesPresent = true,
                    IgnoreForbiddenAttributesPresent = true,
                    TrustAllAlgorithms = true
                };
                requiresSecurityContext = true;
                requiresTimestampPlan = false;                
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrBasica) {
                policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrBasica();
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrTempo) {
                policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrTempo();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta) {
                policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrCompleta();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrArquivamento) {
                policyMapper = CadesPoliciesForGeneration.GetPkiBrazilAdrArquivamento();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrBasicaWithoutCrls) {
                // The WithoutCrls variants reuse the PkiBrazil mapper and wrap it only to set
                // IncludeCrlsInSignedData to false. The outer wrapper leaves that property null,
                // so the false setting survives.
                policyMapper = new CustomCadesPolicyMapper(CadesPoliciesForGeneration.GetPkiBrazilAdrBasica())
                {
                    IncludeCrlsInSignedData = false,
                };
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrTempoWithoutCrls) {
                policyMapper = new CustomCadesPolicyMapper(CadesPoliciesForGeneration.GetPkiBrazilAdrTempo())
                {
                    IncludeCrlsInSignedData = false,
                };
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else {
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            // Same order as in GetPadesPolicy: the security context is checked first, then the
            // timestamp plan.
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            if (requiresTimestampPlan && signaturePolicy.EffectiveTimestampPlan == null) {
                throw TelreToException.Create(ErrorCodes.TimestampPlanRequired, "The signature policy {0} requires a timestamp plan", policyId);
            }
            // Outer wrapper for every CAdES path; its TrustArbitrator, revocation-value and
            // revocation-status settings are applied after any inner wrapper's edits.
            var wrapper = new CustomCadesPolicyMapper(policyMapper) {
                TrustArbitrator = trustArbitrator,
                IncludeRevocationValuesInSignatureTimestamp = includeRevocationValuesInSignatureTimestamp,
                IgnoreRevocationStatusUnknown = options?.IgnoreRevocationStatusUnknown == true
            };
            return wrapper;
        }

        /// <summary>
        /// SecurityContext overload; a null context is passed on as a null arbitrator.
        /// </summary>
        public static List<CadesPolicySpec> GetCadesPolicyForValidation(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options)
        {
            return GetCadesPolicyForValidation(signaturePolicy, securityContext?.GetTrustArbitrator(), options);
        }
        /// <summary>
        /// Returns the CAdES specs accepted when validating under the requested id. Only CadesBes
        /// requires an arbitrator. The PkiBrazil ids return every listed version of their policy,
        /// so a signature made under any of them can match. Any other id, including CmsPermissive
        /// and the signing-time variant, throws InvalidSignaturePolicyId.
        /// </summary>
        public static List<CadesPolicySpec> GetCadesPolicyForValidation(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options)
        {
            List<CadesPolicySpec> policySpecs;
            bool requiresSecurityContext = false;
            var policyId = signaturePolicy.EffectiveId;
            if (trustArbitrator == null) {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            if (policyId == StandardCadesSignaturePolicies.CadesBes) {
                policySpecs = new List<CadesPolicySpec> {
                    CadesPolicySpec.GetCadesBes()
                };
                requiresSecurityContext = true;
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrBasica) {
                // Six versions, V10 through V23, are accepted for AdrBasica, and the same range is
                // used for AdrTempo and AdrCompleta.
                policySpecs = new List<CadesPolicySpec> {
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV10(true),
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV11(true),
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV20(true),
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV21(true),
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(true),
                    CadesPolicySpec.PkiBrazil.GetAdrBasicaV23(true)
                };
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrTempo) {
                policySpecs = new List<CadesPolicySpec> {
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV20(),
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV21(),
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV22(),
                    CadesPolicySpec.PkiBrazil.GetAdrTempoV23()
                };
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrCompleta) {
                policySpecs = new List<CadesPolicySpec> {
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV20(),
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV21(),
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV22(),
                    CadesPolicySpec.PkiBrazil.GetAdrCompletaV23()
                };
            }
            else if (policyId == StandardCadesSignaturePolicies.PkiBrazil.AdrArquivamento) {
                // AdrArquivamento is different: five versions, starting at V20 and ending at V24.
                policySpecs = new List<CadesPolicySpec> {
                    CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20(),
                    CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21(),
                    CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22(),
                    CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23(),
                    CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV24()
                };
            }
            else {
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            // The CAdES specs are cleared with ClearTrustArbitrator(false), where the PAdES and
            // XML lists call ClearTrustArbitrators(true). The resolved arbitrator is then added to
            // each spec in place.
            if (trustArbitrator != null) {
                policySpecs.ForEach(s => {
                    s.ClearTrustArbitrator(false);
                    s.AddTrustArbitrator(trustArbitrator, true);
                });
            }
            if (options?.IgnoreRevocationStatusUnknown == true) {
                policySpecs.ForEach(s => s.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored));
            }
            return policySpecs;
        }

        /// <summary>
        /// Same adapter as StaticPadesPolicyMapper, for CAdES: the certificate is ignored and the
        /// delegate runs on every call.
        /// </summary>
        private class StaticCadesPolicyMapper : ICadesPolicyMapper
        {
            private Func<CadesPolicySpec> getter;

            public StaticCadesPolicyMapper(Func<CadesPolicySpec> getter)
            {
                this.getter = getter;
            }

            public CadesPolicySpec GetPolicy(PKCertificate certificate)
            {
                return getter();
            }
        }

        /// <summary>
        /// CAdES counterpart of PadesPolicyMapperWrapper, also used as the inner layer for
        /// CmsPermissive and the WithoutCrls ids. Unlike the PAdES and XML wrappers, it keeps the
        /// inner mapper in a private field instead of a property.
        /// </summary>
        private class CustomCadesPolicyMapper : BasePolicyMapperWrapper, ICadesPolicyMapper
        {
            private ICadesPolicyMapper policyMapper;

            /// <summary>
            /// When true, GetPolicy turns on revocation values in the spec's signature-timestamp
            /// policy.
            /// </summary>
            public bool IncludeRevocationValuesInSignatureTimestamp { get; set; }

            /// <summary>
            /// Null leaves the inner spec's CRL setting as it is; only an explicit value overwrites
            /// it.
            /// </summary>
            public bool? IncludeCrlsInSignedData { get;set; }

            public CustomCadesPolicyMapper(ICadesPolicyMapper policyMapper)
            {
                this.policyMapper = policyMapper;
            }

            /// <summary>
            /// Edits the inner mapper's spec in a fixed order. With nested wrappers, the inner
            /// wrapper's edits are already in place when this one runs.
            /// </summary>
            public CadesPolicySpec GetPolicy(PKCertificate certificate)
            {
                var spec = policyMapper.GetPolicy(certificate);
                if (TrustArbitrator != null) {
                    spec.ClearTrustArbitrator(false);
                    spec.AddTrustArbitrator(TrustArbitrator, true);
                }
                if (IncludeRevocationValuesInSignatureTimestamp) {
                    spec.SignatureTimestampPolicy.AttributeGeneration.IncludeRevocationValues = true;
                }
                if (IgnoreRevocationStatusUnknown) {
                    spec.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored);
                }
                if (IgnoreRequiredAttributesMissing) {
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonCmsSignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonUnsignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    spec.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.NoCheck;
                }
                if (IgnoreUnknownAttributesPresent) {
                    spec.SetFailureLevel(ValidationItemTypes.UnknownSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.UnknownUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                // Only the forbidden-attribute failure levels are relaxed here; the signing-time
                // check is left as the spec had it.
                if (IgnoreForbiddenAttributesPresent) {
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                if (TrustAllAlgorithms) {
                    spec.DigestAlgorithms.AddRange(Util.AllDigestAlgorithms);
                    spec.SignatureAlgorithms.AddRange(Util.AllSignatureAlgorithms);
                }
                if (IncludeCrlsInSignedData != null) {
                    spec.AttributeGeneration.IncludeCrlsInSignedData = IncludeCrlsInSignedData.Value;
                }
                return spec;
            }
        }


        /// <summary>
        /// SecurityContext overload; a null context becomes a null arbitrator and the fallback
        /// happens in the overload below.
        /// </summary>
        public static Melsano.Pki.Xml.IXmlPolicyMapper GetXmlPolicy(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options)
        {
            return GetXmlPolicy(signaturePolicy, securityContext?.GetTrustArbitrator(), options);
        }
        /// <summary>
        /// Builds an XML signature mapper. Unlike the PAdES and CAdES builders, it also hands the
        /// resolved arbitrator to the XadesBes, XmlDSigBasic and Cod factories. Two extra per-id
        /// settings, a preferred digest algorithm and a Cod flag, are passed to the outer
        /// XmlPolicyMapperWrapper.
        /// </summary>
        public static Melsano.Pki.Xml.IXmlPolicyMapper GetXmlPolicy(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options)
        {
            bool requiresSecurityContext, requiresTimestampPlan;
            // Only the two Cod ids set this to true, and the outer wrapper then rewrites the
            // generation settings.
            bool isCodSpec = false;
            Melsano.Pki.Xml.IXmlPolicyMapper policyMapper;
            // Null keeps the spec's algorithm order. Only CodSha1 and NFePadraoNacionalSha256 set
            // it; CodSha256 leaves it null.
            DigestAlgorithm preferredDigestAlgorithm = null;
            var policyId = signaturePolicy.EffectiveId;
            if (trustArbitrator == null)
            {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            if (policyId == StandardXmlSignaturePolicies.XadesBes) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetXadesBasic(trustArbitrator);
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.XmlDSigBasic) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator);
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.CodSha1) {
                // Cod ids wrap a plain XmlDSig mapper in an inner XmlPolicyMapperWrapper that has
                // no settings of its own, so every Cod-specific edit comes from the outer wrapper.
                policyMapper = new XmlPolicyMapperWrapper(Melsano.Pki.Xml.XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator));
                preferredDigestAlgorithm = DigestAlgorithm.SHA1;
                isCodSpec = true;
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.CodSha256)
            {
                policyMapper = new XmlPolicyMapperWrapper(Melsano.Pki.Xml.XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator));
                isCodSpec = true;
                requiresSecurityContext = true;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacional) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetNFePadraoNacional();
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.NFePadraoNacionalSha256) {
                // Same NF-e mapper as the branch above. The only difference is that the outer
                // wrapper moves SHA-256 to the front of the digest and signature algorithm lists.
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetNFePadraoNacional();
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
                preferredDigestAlgorithm = DigestAlgorithm.SHA256;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica) {
                // This generation branch has no counterpart in the CAdES list of validation specs,
                // but it does in GetXmlAcceptableExplicitPolicies below.
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetPkiBrazilAdrBasica(true);
                requiresSecurityContext = false;
                requiresTimestampPlan = false;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetPkiBrazilAdrTempo();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetPkiBrazilAdrArquivamento();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta) {
                policyMapper = Melsano.Pki.Xml.XmlPoliciesForGeneration.GetPkiBrazilAdrCompleta();
                requiresSecurityContext = false;
                requiresTimestampPlan = true;
            }
            else {
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            // Same order as the other builders: the security context is checked first, then the
            // timestamp plan.
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            if (requiresTimestampPlan && signaturePolicy.EffectiveTimestampPlan == null) {
                throw TelreToException.Create(ErrorCodes.TimestampPlanRequired, "The signature policy {0} requires a timestamp plan", policyId);
            }
            // IsCodSpec gets a plain bool here, so it is never null in the outer wrapper; false
            // simply skips the Cod edits.
            var wrapper = new XmlPolicyMapperWrapper(policyMapper) {
                TrustArbitrator = trustArbitrator,
                IgnoreRevocationStatusUnknown = options?.IgnoreRevocationStatusUnknown == true,
                PreferredDigestAlgorithm = preferredDigestAlgorithm,
                IsCodSpec = isCodSpec
            };
            return wrapper;
        }

        /// <summary>
        /// SecurityContext overload of the explicit XML lookup below; a null context is passed on
        /// as a null arbitrator.
        /// </summary>
        public static List<Melsano.Pki.Xml.XmlPolicySpec> GetXmlAcceptablePolicies(
            SignaturePolicy signaturePolicy,
            SecurityContext securityContext,
            PolicyOptions options)
        {
            return GetXmlAcceptableExplicitPolicies(signaturePolicy, securityContext?.GetTrustArbitrator(), options);
        }
        /// <summary>
        /// Explicit XML policies. Only the four PkiBrazil XAdES ids yield a list, each with two
        /// versions. XadesBes and XmlDSigBasic are refused as implicit, and the Cod and NF-e ids
        /// are not listed here, so they throw InvalidSignaturePolicyId.
        /// </summary>
        public static List<Melsano.Pki.Xml.XmlPolicySpec> GetXmlAcceptableExplicitPolicies(
            SignaturePolicy signaturePolicy,
            ITrustArbitrator trustArbitrator,
            PolicyOptions options)
        {
            List<Melsano.Pki.Xml.XmlPolicySpec> policySpecs = null;
            bool requiresSecurityContext = false, isImplicitPolicy = false;
            Guid policyId = signaturePolicy.EffectiveId;
            if (trustArbitrator == null) {
                trustArbitrator = signaturePolicy.EffectiveSecurityContext?.GetTrustArbitrator();
            }
            if (policyId == StandardXmlSignaturePolicies.XadesBes || policyId == StandardXmlSignaturePolicies.XmlDSigBasic) {
                isImplicitPolicy = true;
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrBasica) {
                policySpecs = new List<Melsano.Pki.Xml.XmlPolicySpec> {
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrBasicaV22(true),
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrBasicaV23(true)
                };
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrTempo) {
                policySpecs = new List<Melsano.Pki.Xml.XmlPolicySpec> {
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrTempoV22(),
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrTempoV23()
                };
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrArquivamento) {
                policySpecs = new List<Melsano.Pki.Xml.XmlPolicySpec> {
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrArquivamentoV23(),
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrArquivamentoV24()
                };
            }
            else if (policyId == StandardXmlSignaturePolicies.PkiBrazil.XadesAdrCompleta) {
                policySpecs = new List<Melsano.Pki.Xml.XmlPolicySpec> {
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrCompletaV23(),
                    Melsano.Pki.Xml.BrazilXmlPolicySpec.GetAdrCompletaV24()
                };
            }
            else {
                throw TelreToException.Create(ErrorCodes.InvalidSignaturePolicyId,
                        "Unknown signature policy: {0}",
                        policyId);
            }
            // As in the PAdES version, policySpecs is null for implicit ids, so this throw must
            // come before the ForEach calls.
            if (isImplicitPolicy) {
                throw TelreToException.Create(ErrorCodes.CannotUseImplicitPolicyAsExplicit,
                    "The signature policy {0} cannot be used as one of the AcceptableExplicitPolicies because it is an implicit policy",
                    policyId);
            }
            if (requiresSecurityContext && trustArbitrator == null) {
                throw TelreToException.Create(ErrorCodes.SecurityContextRequired,
                        "The signature policy {0} requires a security context",
                        policyId);
            }
            // Edits each returned spec in place, clearing its arbitrators and adding the resolved
            // one; with no arbitrator, the factory's arbitrators stay.
            if (trustArbitrator != null) {
                policySpecs.ForEach(s => {
                    s.ClearTrustArbitrators(true);
                    s.AddTrustArbitrator(trustArbitrator, true);
                });
            }
            if (options?.IgnoreRevocationStatusUnknown == true) {
                policySpecs.ForEach(s => s.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored));
            }
            return policySpecs;
        }

        /// <summary>
        /// XML decorator. Like the other wrappers it edits the inner mapper's spec, and it can also
        /// rewrite the generation settings for Cod. In addition, it can move a preferred digest
        /// algorithm and the matching RSA signature algorithm to the front of their lists.
        /// </summary>
        private class XmlPolicyMapperWrapper : BasePolicyMapperWrapper, Melsano.Pki.Xml.IXmlPolicyMapper
        {
            public Melsano.Pki.Xml.IXmlPolicyMapper PolicyMapper { get; set; }

            /// <summary>
            /// Nullable; null and false both leave the generation settings unchanged.
            /// </summary>
            public bool? IsCodSpec { get; set; }

            /// <summary>
            /// When set, it must be MD5, SHA1, SHA256, SHA384 or SHA512; any other value makes
            /// GetPolicy throw NotSupportedException.
            /// </summary>
            public DigestAlgorithm PreferredDigestAlgorithm { get; set; }

            public XmlPolicyMapperWrapper(Melsano.Pki.Xml.IXmlPolicyMapper policyMapper)
            {
                this.PolicyMapper = policyMapper;
            }

            /// <summary>
            /// Applies the edits in a fixed order: arbitrator, failure levels, algorithm lists, Cod
            /// generation settings, then the preferred-algorithm reordering last, so nothing later
            /// in this method changes the resulting order.
            /// </summary>
            public Melsano.Pki.Xml.XmlPolicySpec GetPolicy(PKCertificate certificate)
            {
                var spec = PolicyMapper.GetPolicy(certificate);
                if (TrustArbitrator != null) {
                    spec.ClearTrustArbitrators();
                    spec.AddTrustArbitrator(TrustArbitrator);
                }
                if (IgnoreRevocationStatusUnknown) {
                    spec.SetFailureLevel(ValidationItemTypes.RevocationStatusUnknown, ValidationFailureLevels.ItemIgnored);
                }
                if (IgnoreRequiredAttributesMissing) {
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonCmsSignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.KnownMandatoryCommonUnsignedAttributeAbsent, ValidationFailureLevels.ItemIgnored);
                    // For XML this switches off the signing-certificate property check instead of
                    // a CMS attribute.
                    spec.Validation.SigningCertificateProperty = ValidationRequirementLevels.NoCheck;
                }
                if (IgnoreUnknownAttributesPresent) {
                    spec.SetFailureLevel(ValidationItemTypes.UnknownSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.UnknownUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                if (IgnoreForbiddenAttributesPresent) {
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenSignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                    spec.SetFailureLevel(ValidationItemTypes.ForbiddenUnsignedAttributePresent, ValidationFailureLevels.ItemIgnored);
                }
                if (TrustAllAlgorithms) {
                    spec.DigestAlgorithms.AddRange(Util.AllDigestAlgorithms);
                    spec.SignatureAlgorithms.AddRange(Util.AllSignatureAlgorithms);
                }
                // Clears every transformation the inner spec had and keeps only the
                // enveloped-signature transform. It then omits element ids, includes the key
                // value, and puts the certificates except the trust anchor into X509Data,
                // identified by subject name only.
                if (IsCodSpec != null) {
                    if (IsCodSpec.Value) {
                        spec.Generation.XmlTransformations.Clear();
                        spec.Generation.XmlTransformations.Add(XmlTransformation.EnvelopedSignature);
                        spec.Generation.OmitSignatureElementIds = true;
                        spec.Generation.IncludeKeyValue = true;
                        spec.Generation.X509DataCertificates = InclusionLevel.ExceptTrustAnchor;
                        spec.Generation.X509DataFields = X509DataFields.SubjectName;
                    }
                }
                if (PreferredDigestAlgorithm != null)
                {
                    SignatureAlgorithm preferredSig;
                    // Each supported digest maps to its RSA signature algorithm; for example,
                    // SHA256 selects SHA256WithRSA.
                    if (PreferredDigestAlgorithm == DigestAlgorithm.MD5) {
                        preferredSig = SignatureAlgorithm.MD5WithRSA;
                    }
                    else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA1) {
                        preferredSig = SignatureAlgorithm.SHA1WithRSA;
                    }
                    else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA256) {
                        preferredSig = SignatureAlgorithm.SHA256WithRSA;
                    }
                    else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA384) {
                        preferredSig = SignatureAlgorithm.SHA384WithRSA;
                    }
                    else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA512) {
                        preferredSig = SignatureAlgorithm.SHA512WithRSA;
                    }
                    else {
                        // Reached for any digest outside the five above; the exception discards
                        // the spec this call had been editing.
                        throw new NotSupportedException();
                    }

                    // Remove followed by Insert at index 0 moves the algorithm to the front, or
                    // adds it there if it was absent. For example, [SHA256WithRSA, SHA1WithRSA]
                    // with SHA1 preferred becomes [SHA1WithRSA, SHA256WithRSA].
                    spec.SignatureAlgorithms.Remove(preferredSig);
                    spec.SignatureAlgorithms.Insert(0, preferredSig);

                    // The digest list is reordered the same way, so both lists start with the
                    // matching pair.
                    spec.DigestAlgorithms.Remove(PreferredDigestAlgorithm);
                    spec.DigestAlgorithms.Insert(0, PreferredDigestAlgorithm);
                }
                return spec;
            }
        }
    }
}
