/*
 * Maps the API's policy enums to signature policy specs for CAdES, PAdES and XML, attaching a
 * caller-supplied trust arbitrator to each spec. The two mappers that take a signer info or a
 * signature handle validation. With a specific policy they delegate to the single-policy mapper
 * with generation set to false. Otherwise they load every listed version of each acceptable Brazil
 * policy into a catalog and let the catalog choose based on the signature. The single-policy
 * mappers build a spec per certificate, can clear the spec's own arbitrators before adding the
 * caller's, and trim embedded revocation or certificate data when CertificateValidationLevel is
 * Offline.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Stores;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Chooses a CAdES policy spec for each signer info: either one fixed policy, or the best match
    /// among the acceptable ones.
    /// </summary>
    public class WebPkiCadesPolicyMapperBySignerInfo : ICadesPolicyMapperBySignerInfo
    {

        private ITrustArbitrator trustArbitrator;

        private CadesPolicies? specificPolicy;

        private List<CadesPolicies> acceptablePolicies;

        /// <summary>
        /// When true, the arbitrators that come with the chosen spec are cleared before the
        /// caller's arbitrator is added.
        /// </summary>
        private bool clearPolicyArbitrators;

        public WebPkiCadesPolicyMapperBySignerInfo(CadesPolicies? specificPolicy, List<CadesPolicies> acceptablePolicies, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators)
        {
            // A fixed policy makes the acceptable list optional. Without one, a null list, or one
            // that Util.ListAny rejects, fails here with CommandParameterNotSet rather than
            // leaving an empty catalog for later.
            if (!(specificPolicy.HasValue)) {
                if (acceptablePolicies == null || !(Util.ListAny(acceptablePolicies))) {
                    throw new WebPkiException(Strings.Get(1508874445), ErrorCodes.CommandParameterNotSet);
                }
            }

            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.specificPolicy = specificPolicy;
            this.acceptablePolicies = acceptablePolicies;
            this.trustArbitrator = trustArbitrator;
        }

        public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
        {
            if (specificPolicy.HasValue) {
                // The generation argument is passed as false, and the delegate's
                // CertificateValidationLevel is not assigned here.
                WebPkiCadesPolicyMapper mapper = new WebPkiCadesPolicyMapper(specificPolicy.Value, trustArbitrator, clearPolicyArbitrators, false);
                // This path uses only the signing certificate from the signer info.
                return mapper.GetPolicy(signerInfo.SigningCertificate);
            } else {
                CadesAcceptablePoliciesCatalog acceptablePoliciesCatalog = new CadesAcceptablePoliciesCatalog();
                // Each enum value expands to every version of that policy, so a signer made under
                // any listed version can be matched. For example, [BrazilAdrTempo,
                // BrazilAdrArquivamento] loads five Tempo specs and four Arquivamento specs, nine
                // in all. Values without a case, such as Cms or CadesT, add nothing and raise no
                // error, and a repeated value adds its versions a second time.
                foreach (CadesPolicies cadesPolicy in acceptablePolicies) {
                    switch (cadesPolicy) {
                        // Only the Basica getters are called with the true argument.
                        case CadesPolicies.BrazilAdrBasica:
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV10(true));
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV11(true));
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV20(true));
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV21(true));
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrBasicaV22(true));
                            break;
                        case CadesPolicies.BrazilAdrTempo:
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV10());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV11());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV20());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV21());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrTempoV22());
                            break;
                        case CadesPolicies.BrazilAdrValidacao:
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV10());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV11());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV20());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV21());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrValidacaoV22());
                            break;
                        case CadesPolicies.BrazilAdrCompleta:
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV10());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV11());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV20());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV21());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrCompletaV22());
                            break;
                        case CadesPolicies.BrazilAdrArquivamento:
                            // Arquivamento runs from V20 to V23, while the other Brazil policies
                            // here run from V10 to V22.
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV20());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV21());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV22());
                            acceptablePoliciesCatalog.AddPolicy(CadesPolicySpec.PkiBrazil.GetAdrArquivamentoV23());
                            break;
                    }
                }
                // The catalog picks the spec that matches the signature, so the enum list only
                // limits the candidates.
                CadesPolicySpec generationPolicy = acceptablePoliciesCatalog.GetPolicy(signerInfo);
                if (clearPolicyArbitrators) {
                    generationPolicy.ClearTrustArbitrator(true);
                }
                // This Add comes after the optional clear, so clearing does not remove the
                // caller's arbitrator from the returned spec.
                generationPolicy.AddTrustArbitrator(trustArbitrator, false);
                return generationPolicy;
            }
        }
    }

    /// <summary>
    /// XML counterpart of the CAdES signer-info mapper; it selects a policy spec from the signature
    /// itself.
    /// </summary>
    public class WebPkiXmlValidationPolicyMapper : IXmlPolicyMapperBySignature
    {

        private ITrustArbitrator trustArbitrator;

        private bool clearPolicyArbitrators;

        private XmlPolicies? specificPolicy;

        private IEnumerable<XmlPolicies> acceptablePolicies;

        /// <summary>
        /// No argument check here: with no specific policy and a null or empty list, the catalog
        /// stays empty and GetPolicy is still called on it.
        /// </summary>
        public WebPkiXmlValidationPolicyMapper(XmlPolicies? specificPolicy, IEnumerable<XmlPolicies> acceptablePolicies, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators)
        {
            this.trustArbitrator = trustArbitrator;
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.specificPolicy = specificPolicy;
            this.acceptablePolicies = acceptablePolicies;
        }

        public XmlPolicySpec GetPolicy(XmlSignature signature)
        {

            if (specificPolicy.HasValue) {
                WebPkiXmlPolicyMapper mapper = new WebPkiXmlPolicyMapper(specificPolicy.Value, trustArbitrator, clearPolicyArbitrators, false);
                return mapper.GetPolicy(signature.SigningCertificate);
            } else {
                XmlAcceptablePoliciesCatalog acceptablePoliciesCatalog = new XmlAcceptablePoliciesCatalog();
                // Null and empty lists are both skipped, which leaves the catalog empty.
                if (acceptablePolicies != null && acceptablePolicies.Any()) {
                    foreach (XmlPolicies cadesPolicy in acceptablePolicies) {
                        switch (cadesPolicy) {
                            case XmlPolicies.BrazilAdrBasica:
                                // Each XML policy loads two consecutive versions, and Basica again
                                // takes the true argument.
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrBasicaV22(true));
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrBasicaV23(true));
                                break;
                            case XmlPolicies.BrazilAdrTempo:
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrTempoV22());
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrTempoV23());
                                break;
                            case XmlPolicies.BrazilAdrCompleta:
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrCompletaV23());
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrCompletaV24());
                                break;
                            case XmlPolicies.BrazilAdrArquivamento:
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrArquivamentoV23());
                                acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrArquivamentoV24());
                                break;
                            // Any value without a case, such as XmlDSig or BrazilNFe, stops the
                            // whole call with CommandInvalidParameter and the value's name
                            // appended. The CAdES mapper, by contrast, skips such values.
                            default:
                                throw new WebPkiException(Strings.Get(1508874471)  + cadesPolicy.ToString(), ErrorCodes.CommandInvalidParameter);
                        }
                    }
                }
                XmlPolicySpec generationPolicy = acceptablePoliciesCatalog.GetPolicy(signature);
                // Same clear-then-add order as in the CAdES mapper, so the caller's arbitrator is
                // still there after the clear.
                if (clearPolicyArbitrators) {
                    generationPolicy.ClearTrustArbitrators(true);
                }
                generationPolicy.AddTrustArbitrator(trustArbitrator, false);
                return generationPolicy;
            }
        }
    }

    /// <summary>
    /// Builds the CAdES generation spec for one fixed policy and a given signer certificate.
    /// </summary>
    public class WebPkiCadesPolicyMapper : ICadesPolicyMapper
    {

        private ITrustArbitrator trustArbitrator;

        private CadesPolicies policy;

        private bool clearPolicyArbitrators;

        private bool generation = true;

        /// <summary>
        /// Set by the caller after construction; only the Offline value changes what GetPolicy
        /// returns.
        /// </summary>
        public CertificateValidationLevels CertificateValidationLevel { get; set; }

        public WebPkiCadesPolicyMapper(CadesPolicies policy, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators, bool generation = true)
        {
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.policy = policy;
            this.trustArbitrator = trustArbitrator;
            this.generation = generation;
        }

        public CadesPolicySpec GetPolicy(PKCertificate certificate)
        {
            CadesPolicySpec cadesPolicy = null;
            switch (this.policy) {
                // Cms is CAdES-BES with the signing-certificate attribute marked NotPresent,
                // signing time included, and the RevocationStatus failure level set to NotAllowed.
                case CadesPolicies.Cms:
                    cadesPolicy = CadesPolicySpec.GetCadesBes(trustArbitrator);
                    cadesPolicy.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.NotPresent;
                    cadesPolicy.AttributeGeneration.IncludeSigningTime = true;
                    cadesPolicy.SetFailureLevel(ValidationItemTypes.RevocationStatus, ValidationFailureLevels.NotAllowed);
                    break;
                // Plain BES differs from the factory defaults only by including signing time.
                case CadesPolicies.CadesBes:
                    cadesPolicy = CadesPolicySpec.GetCadesBes(trustArbitrator);
                    cadesPolicy.AttributeGeneration.IncludeSigningTime = true;
                    break;
                case CadesPolicies.CadesT:
                    cadesPolicy = CadesPolicySpec.GetCadesT(trustArbitrator);
                    break;
                // Brazil specs come from a generation catalog that picks the version for this
                // certificate, so the caller's arbitrator is added afterwards instead of being
                // passed in.
                case CadesPolicies.BrazilAdrBasica:
                    cadesPolicy = CadesPoliciesForGeneration.GetPkiBrazilAdrBasica().GetPolicy(certificate);
                    cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrTempo:
                    cadesPolicy = CadesPoliciesForGeneration.GetPkiBrazilAdrTempo().GetPolicy(certificate);
                    cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrValidacao:
                    cadesPolicy = CadesPoliciesForGeneration.GetPkiBrazilAdrValidacao().GetPolicy(certificate);
                    cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrCompleta:
                    cadesPolicy = CadesPoliciesForGeneration.GetPkiBrazilAdrCompleta().GetPolicy(certificate);
                    cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrArquivamento:
                    cadesPolicy = CadesPoliciesForGeneration.GetPkiBrazilAdrArquivamento().GetPolicy(certificate);
                    cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                default:
                    // Values without a case fail with CommandInvalidParameter, with the enum name
                    // appended to the message.
                    throw new WebPkiException(Strings.Get(1508874471) + this.policy.ToString(), ErrorCodes.CommandInvalidParameter);
            }

            // For offline signing, embedded CRLs are left out and certificate inclusion in the
            // signed data is set to None.
            if (this.CertificateValidationLevel == CertificateValidationLevels.Offline) {
                cadesPolicy.AttributeGeneration.IncludeCrlsInSignedData = false;
                cadesPolicy.AttributeGeneration.IncludeCertificatesInSignedData = InclusionLevel.None;
                
            }
            // For the Brazil cases the arbitrator has already been added. With BrazilAdrTempo and
            // clearing on, for example, the sequence is Add, ClearTrustArbitrator(true), then Add
            // again, so the second Add restores it after the clear.
            if (clearPolicyArbitrators) {
                cadesPolicy.ClearTrustArbitrator(true);
                cadesPolicy.AddTrustArbitrator(trustArbitrator, false);
            }
            

            return cadesPolicy;
        }
    }

    /// <summary>
    /// Builds the PAdES spec for one fixed policy and a given signer certificate.
    /// </summary>
    public class WebPkiPadesPolicyMapper : IPadesPolicyMapper
    {

        private ITrustArbitrator trustArbitrator;

        private PadesPolicies policy;

        private bool clearPolicyArbitrators;

        public CertificateValidationLevels CertificateValidationLevel { get; set; }

        public WebPkiPadesPolicyMapper(PadesPolicies policy, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators)
        {
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.policy = policy;
            this.trustArbitrator = trustArbitrator;
        }

        public PadesPolicySpec GetPolicy(PKCertificate certificate)
        {
            PadesPolicySpec padesPolicy = null;
            switch (this.policy) {
                case PadesPolicies.Basic:
                    padesPolicy = PadesPolicySpec.GetBasic(trustArbitrator);
                    break;
                case PadesPolicies.PadesT:
                    // PadesT goes through the generation catalog but, unlike the Brazil cases,
                    // receives the arbitrator through the factory call.
                    padesPolicy = PadesPoliciesForGeneration.GetPadesT(trustArbitrator).GetPolicy(certificate);
                    break;
                case PadesPolicies.BrazilAdrBasica:
                    padesPolicy = PadesPoliciesForGeneration.GetPkiBrazilAdrBasica().GetPolicy(certificate);
                    padesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case PadesPolicies.BrazilAdrTempo:
                    padesPolicy = PadesPoliciesForGeneration.GetPkiBrazilAdrTempo().GetPolicy(certificate);
                    padesPolicy.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case PadesPolicies.DaltalinLegacy:
                    // DaltalinLegacy and AdobeReader are built from the basic policy by the
                    // helpers below.
                    padesPolicy = getDaltalinLegacy(trustArbitrator);
                    break;
                case PadesPolicies.AdobeReader:
                    padesPolicy = getAdobeReader(trustArbitrator);
                    break;
                default:
                    throw new WebPkiException(Strings.Get(1508874471) + policy.ToString(), ErrorCodes.CommandInvalidParameter);
            }
            // Clearing also applies to the helper-built specs, so with clearing on, a
            // DaltalinLegacy spec is cleared and then has the caller's arbitrator added back. The
            // clear call passes false here, while the CAdES mapper passes true.
            if (clearPolicyArbitrators) {
                padesPolicy.ClearTrustArbitrators(false);
                padesPolicy.AddTrustArbitrator(trustArbitrator, false);
            }

            // Offline disables LTV generation in the signer attributes and changes no other
            // setting.
            if (this.CertificateValidationLevel == CertificateValidationLevels.Offline) {
                padesPolicy.SignerSpecs.AttributeGeneration.EnableLtv = false;
            }

            return padesPolicy;
        }

        /// <summary>
        /// The parameter shadows the field of the same name; GetPolicy passes that field, so both
        /// refer to the same arbitrator.
        /// </summary>
        private PadesPolicySpec getDaltalinLegacy(ITrustArbitrator trustArbitrator)
        {
            // Links the PkiBrazil arbitrator and the caller's, in that order, and passes the
            // combination to the basic policy.
            LinkedTrustArbitrator trustArbitrator2 = new LinkedTrustArbitrator();
            trustArbitrator2.Add(TrustArbitrators.PkiBrazil);
            trustArbitrator2.Add(trustArbitrator);
            PadesPolicySpec policy = PadesPolicySpec.GetBasic(trustArbitrator2);
            // Marks CMS signing time and the signing-certificate attribute as NotPresent, and adds
            // SHA-1 digests with RSA and DSA to the accepted algorithms.
            policy.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.NotPresent;
            policy.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.NotPresent;
            policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
            policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
            policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithDSA);
            return policy;
        }

        /// <summary>
        /// Basic policy with the NotAllowed failure level set for six validation item types: signed
        /// and unsigned attributes, revocation status, both kinds of signature policy, and chain
        /// status.
        /// </summary>
        private PadesPolicySpec getAdobeReader(ITrustArbitrator trustArbitrator)
        {
            PadesPolicySpec policy = PadesPolicySpec.GetBasic(trustArbitrator);
            policy.SetFailureLevel(ValidationItemTypes.SignedAttribute, ValidationFailureLevels.NotAllowed);
            policy.SetFailureLevel(ValidationItemTypes.UnsignedAttribute, ValidationFailureLevels.NotAllowed);
            policy.SetFailureLevel(ValidationItemTypes.RevocationStatus, ValidationFailureLevels.NotAllowed);
            policy.SetFailureLevel(ValidationItemTypes.SignaturePolicies, ValidationFailureLevels.NotAllowed);
            policy.SetFailureLevel(ValidationItemTypes.PadesSignaturePolicies, ValidationFailureLevels.NotAllowed);
            policy.SetFailureLevel(ValidationItemTypes.ChainOk, ValidationFailureLevels.NotAllowed);
            // Marks the signing-certificate and CMS signing-time attributes as NotPresent, and
            // adds the full CommonUtil digest and signature algorithm lists.
            policy.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.NotPresent;
            policy.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.NotPresent;
            policy.DigestAlgorithms.AddRange(CommonUtil.AllDigestAlgorithms);
            policy.SignatureAlgorithms.AddRange(CommonUtil.AllSignatureAlgorithms);
            return policy;
        }
    }

    /// <summary>
    /// Builds the XML generation spec for one fixed policy and a given signer certificate.
    /// </summary>
    public class WebPkiXmlPolicyMapper : IXmlPolicyMapper
    {

        private ITrustArbitrator trustArbitrator;

        private XmlPolicies policy;

        private bool clearPolicyArbitrators;

        private bool generation;

        public CertificateValidationLevels CertificateValidationLevel { get; set; }

        public WebPkiXmlPolicyMapper(XmlPolicies policy, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators, bool generation = true)
        {
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.policy = policy;
            this.trustArbitrator = trustArbitrator;
            this.generation = generation;
        }

        public XmlPolicySpec GetPolicy(PKCertificate certificate)
        {
            XmlPolicySpec xadesPolicy = null;
            // Tracks whether the caller's arbitrator still has to be added; cases whose factory
            // already took it as an argument set this to false.
            bool applyArbitrator = true;
            switch (this.policy) {
                case XmlPolicies.XmlDSig:
                    xadesPolicy = XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator).GetPolicy(certificate);
                    // XmlDSig and XadesBes receive the arbitrator in the factory call, so
                    // clearPolicyArbitrators has no effect on them.
                    applyArbitrator = false;
                    break;
                case XmlPolicies.BrazilNFe:
                    // The NFe and Brazil factories take no arbitrator, so these cases leave
                    // applyArbitrator true.
                    xadesPolicy = XmlPoliciesForGeneration.GetNFePadraoNacional().GetPolicy(certificate);
                    break;
                case XmlPolicies.XadesBes:
                    xadesPolicy = XmlPoliciesForGeneration.GetXadesBasic(trustArbitrator).GetPolicy(certificate);
                    applyArbitrator = false;
                    break;
                case XmlPolicies.BrazilAdrBasica:
                    xadesPolicy = XmlPoliciesForGeneration.GetPkiBrazilAdrBasica(true).GetPolicy(certificate);
                    break;
                case XmlPolicies.BrazilAdrTempo:
                    xadesPolicy = XmlPoliciesForGeneration.GetPkiBrazilAdrTempo().GetPolicy(certificate);
                    break;
                case XmlPolicies.BrazilAdrCompleta:
                    xadesPolicy = XmlPoliciesForGeneration.GetPkiBrazilAdrCompleta().GetPolicy(certificate);
                    break;
                case XmlPolicies.BrazilAdrArquivamento:
                    xadesPolicy = XmlPoliciesForGeneration.GetPkiBrazilAdrArquivamento().GetPolicy(certificate);
                    break;
                default:
                    throw new WebPkiException(Strings.Get(1508874471) + this.policy.ToString(), ErrorCodes.CommandInvalidParameter);
            }
            // For example, BrazilNFe with clearing off keeps the factory's arbitrators and appends
            // the caller's; with clearing on, ClearTrustArbitrators(false) runs first.
            if (applyArbitrator) {
                if (clearPolicyArbitrators) {
                    xadesPolicy.ClearTrustArbitrators(false);
                }
                xadesPolicy.AddTrustArbitrator(trustArbitrator, false);
            }
            // Offline leaves certificates out of the signature's X509Data.
            if (this.CertificateValidationLevel == CertificateValidationLevels.Offline) {
                
                xadesPolicy.Generation.X509DataCertificates = InclusionLevel.None;
            }
            return xadesPolicy;
        }
    }

    /// <summary>
    /// Payload with a blacklist keyed by string; the JsonProperty attribute makes Newtonsoft read
    /// and write it under the name bl.
    /// </summary>
    public class WebPkiHomeData
    {

        [JsonPropertyAttribute(PropertyName = "bl")]
        public Dictionary<string, BlacklistTypes> Blacklist { get; set; }
    }

    /// <summary>
    /// Namespace-qualified XML attribute given as local name, value and namespace URI, with no
    /// prefix field.
    /// </summary>
    public class XmlAttributeModel
    {
        public string LocalName { get; set; }
        public string Value { get; set; }
        public string NamespaceUri { get; set; }

        public XmlAttributeModel()
        {
        }
    }

}
