/*
 * Builds ready-made XML signature policy specs for the ICP-Brasil PKI: one fixed SHA-1 profile
 * (GetNFePadraoNacional) and four versioned families (AdrBasica, AdrTempo, AdrCompleta,
 * AdrArquivamento). Each public family method passes a fixed Version key to a private builder. The
 * builder starts from getIcpBrasilCommon, picks the policy identifier and signing period for that
 * key, sets which properties and timestamps are generated and required, and then asks two shared
 * lookup tables (getIcpBrasilTrustedRootsTemplate1, getIcpBrasilSignatureAlgorithmsTemplate1) for
 * the trust anchors and algorithms of that same key. Every call builds and returns a new
 * XmlPolicySpec, so a caller can change the result without affecting later calls.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using Melsano.Pki.Cades;

namespace Melsano.Pki.Xml
{

    /// <summary class="platform:dotnet">
    /// Offers methods to create standard signature policies for Brazil.
    /// </summary>
    public static class BrazilXmlPolicySpec
    {
        /// <summary>
        /// Builds a standalone profile that does not go through getIcpBrasilCommon, so none of the
        /// optional validation transformations used by the versioned families are set here. It
        /// allows only SHA-1 with RSA and trusts whatever TrustArbitrators.PkiBrazil accepts.
        /// </summary>
        public static XmlPolicySpec GetNFePadraoNacional()
        {
            // A new spec on each call, so the settings below never leak between callers.
            var policy = new XmlPolicySpec();

            // The one-argument overload is used here, unlike the versioned builders, which pass
            // false as a second argument.
            policy.AddTrustArbitrator(TrustArbitrators.PkiBrazil);

            // Only the signer's own certificate goes into X509Data, not the chain up to the root.
            policy.Generation.X509DataCertificates = InclusionLevel.SigningCertificateOnly;

            // SHA-1 with RSA is the only accepted signature algorithm, which is why the
            // signer-substitution check is turned off further down.
            policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
            // The digest list has to match the signature algorithm, so SHA-1 is also the only
            // accepted reference digest.
            policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);

            // The list is replaced, not appended to, so any default transformations on Generation
            // are dropped. Order matters: in XML-DSig the enveloped-signature transform removes
            // the Signature element from the input before C14N canonicalizes what is left.
            policy.Generation.XmlTransformations = new System.Collections.Generic.List<XmlTransformation>
            {
                XmlTransformation.EnvelopedSignature, XmlTransformation.C14N
            };

            // When generating SHA-1 signatures, we must turn off Signer Substitution vulnerability,
            // otherwise the signature will be considered invalid.
            policy.SetFailureLevel(ValidationItemTypes.SignatureVulnerableToSignerSubstitution, ValidationFailureLevels.Ignore);

            // According to http://www.nfe.fazenda.gov.br/portal/exibirArquivo.aspx?conteudo=SVy7trhSNJw%3D&tipoConteudo=uiDEdJ3MLNs%3D,
            // item 8.2.2, we must omit element Ids.
            policy.Generation.OmitSignatureElementIds = true;

            // The caller gets a fully configured spec. Nothing else is kept or cached.
            return policy;
        }

        /// <summary>
        /// Returns a XML signature policy spec with common restrictions for the ICP-Brasil XAdES policies.
        /// </summary>
        /// <returns></returns>
        private static XmlPolicySpec getIcpBrasilCommon()
        {
            // Shared base for the four versioned builders. It only touches validation settings, so
            // generation defaults stay as XmlPolicySpec sets them until each builder overrides
            // them.
            var policy = new XmlPolicySpec();

            // ICP-Brasil makes several examples (e.g. NFe) that omit the XML Transformation elements,
            // this is probably a flaw in their spec because elements in the ds namespace are not
            // meant to be signed/hashed. So, if the XmlTransformations element is missing, we must
            // apply them anyway.

            policy.Validation.OptionalXmlTransformations.AddRange(XmlTransformation.GetCanonicalizations());
            // Added after the canonicalizations, so the list holds every canonicalization returned
            // by GetCanonicalizations followed by the enveloped-signature transform.
            policy.Validation.OptionalXmlTransformations.Add(XmlTransformation.EnvelopedSignature);

            // Each builder gets its own instance, so adding to its lists never changes another
            // policy.
            return policy;
        }

        /// <summary>
        /// Maps a policy Version key to the ICP-Brasil root certificates that a signature under
        /// that policy may chain to. Comparison uses Version value equality on all components. For
        /// example, key 2.4.3 yields roots V2 and V5, and 2.5.0 yields V5 and V12.
        /// </summary>
        private static ITrustArbitrator getIcpBrasilTrustedRootsTemplate1(Version version)
        {
            // Certificates are added in the order the branch lists them. The resulting list is
            // wrapped in a TrustedRoots arbitrator below.
            var trustedRoots = new System.Collections.Generic.List<PKCertificate>();

            // Version equality compares Build and Revision too. new Version(2, 2) has Build -1, so
            // it does not equal new Version(2, 2, 0) and would fall through to the
            // NotSupportedException.
            if (version == new Version(2, 2, 0) ||
                version == new Version(2, 2, 1))
            {
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV0());
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV1());
            }
            else if (version == new Version(2, 3, 0))
            {
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV1());
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV2());
            }
            else if (version == new Version(2, 4, 0) ||
                        version == new Version(2, 4, 1) ||
                        version == new Version(20, 04, 7))
            {
                // The key 20.04.7 is grouped with 2.4.0 and 2.4.1 and trusts only root V2. The
                // literal 04 is the decimal integer 4 in C#, so this is new Version(20, 4, 7).
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV2());
            }
            else if (version == new Version(2, 4, 2) ||
                        version == new Version(2, 4, 3))
            {
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV2());
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV5());
            }
            else if (version == new Version(2, 5, 0))
            {
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV5());
                trustedRoots.Add(Stores.CoreCertificateStore.GetIcpBrasilRootV12());
            }
            else
            {
                // Any key outside the table, for example 2.6.0, throws before any certificate is
                // loaded.
                throw new NotSupportedException();
            }

            // Each call builds a new arbitrator. Callers that need the same anchor in several
            // places fetch it once and reuse the reference.
            return new TrustedRoots(trustedRoots);
        }

        /// <summary>
        /// Same Version keys as the roots table, but mapped to the accepted signature algorithms.
        /// The list order is kept, and callers derive the digest list from it. For example, 2.5.0
        /// gives SHA256WithRSA then SHA512WithRSA, so callers accept the digests those two report.
        /// </summary>
        private static System.Collections.Generic.List<SignatureAlgorithm> getIcpBrasilSignatureAlgorithmsTemplate1(Version version)
        {
            var signatureAlgorithms = new System.Collections.Generic.List<SignatureAlgorithm>();

            if (version == new Version(2, 2, 0) ||
                version == new Version(2, 2, 1))
            {
                signatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
            }
            else if (version == new Version(2, 3, 0))
            {
                // For 2.3.0 the SHA-256 variant is listed first and SHA-1 is still accepted after
                // it.
                signatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
                signatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
            }
            else if (version == new Version(2, 4, 0) ||
                        version == new Version(2, 4, 1) ||
                        version == new Version(20, 04, 7))
            {
                signatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
            }
            else if (version == new Version(2, 4, 2) ||
                        version == new Version(2, 4, 3) ||
                        version == new Version(2, 5, 0))
            {
                // The 2.4.2, 2.4.3 and 2.5.0 keys share one branch here, although the roots table
                // splits 2.5.0 into its own branch.
                signatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
                signatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
            }
            else
            {
                // An unknown key throws NotSupportedException, the same as the roots table, so
                // both tables fail the same way on a bad key.
                throw new NotSupportedException();
            }

            // A new list per call, so AddRange on the callers' policy lists cannot change it.
            return signatureAlgorithms;
        }

        /// <summary>
        /// Builds the basic-reference family. It is the only builder that lets the caller choose
        /// whether signing time is generated. The others force it on. The Version key selects the
        /// policy identifier, the signing period, the roots and the algorithms, which all have to
        /// agree for a given key.
        /// </summary>
        private static XmlPolicySpec getAdrBasica(Version version, bool includeSigningTime)
        {
            // Starts from the common validation settings, then layers on generation and validation
            // rules.
            var policy = getIcpBrasilCommon();

            // Set before the version check, so a bad key still throws without returning a
            // half-built spec.
            policy.Generation.IncludeSigningTimeProperty = includeSigningTime;

            // Signature policy identifier
            // See http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_2.pdf
            if (version == new Version(20, 04, 7))
            {
                // The identifier bundles the policy OID, the URI of its DER document and a SHA-256
                // hash of that document. Convert.FromBase64String decodes the hash bytes on each
                // call and throws FormatException on malformed text, so an edited literal fails at
                // call time.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrBasicaV22,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_2.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("RdzjK3yQhff+LlVoPa9Wv/54c6gD4KWw4pggFqY5aoA=")
                    )
                };

                // Each string carries an explicit -03:00 offset, so the parsed instants do not
                // depend on the machine's local time zone.
                policy.SigningPeriodStart = DateTimeOffset.Parse("2014-10-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2018-08-10T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 2))
            {
                // Key 2.4.2 backs the public V23 method. The public method names and the Version
                // keys do not share the same numbers.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrBasicaV23,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_3.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("cRR/lun2EIFMNPTY2Bg8m4T0ldgGsxpK0iq2A97JLkI=")
                    )
                };

                // Only the window bounds are stored here. Whatever enforces them is outside this
                // class.
                policy.SigningPeriodStart = DateTimeOffset.Parse("2020-01-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 3))
            {
                // Signature policy identifier
                // See https://www.gov.br/iti/pt-br/central-de-conteudo/doc-icp-15-03-versao-7-8-pdf
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrBasicaV24,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_4.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("NOOFcoCH8XAvZtS2booqWaD7ULzJeGk/E/C48y/6btk=")
                    )
                };

                // Start and end are both set together per branch, so the window always belongs to
                // the same policy identifier.
                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-07-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 5, 0))
            {
                // Key 2.5.0 uses the V25 OID and DER URI, and its roots table branch (V5 and V12)
                // differs from the 2.4.x keys.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrBasicaV25,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_5.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                            DigestAlgorithm.SHA256,
                            Convert.FromBase64String("R1rKDT12L9WlMJclhPChpJp07JpyEJ/80FobwW6xHFA=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-09-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else
            {
                // Only 20.04.7, 2.4.2, 2.4.3 and 2.5.0 have identifiers. Any other key, including
                // 2.3.0, which the lookup tables do accept, throws NotImplementedException here.
                throw new NotImplementedException();
            }

            // The signature policy identifier property is mandatory
            policy.Generation.IncludeSignaturePolicyIdentifierProperty = true;

            // The signing certificate property is mandatory
            policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Must;

            // The signature policy identifier property is also mandatory
            policy.Validation.SignaturePolicyIdentifierProperty = ValidationRequirementLevels.Must;

            if (version == Version.Parse("2.2.0") ||
                version == Version.Parse("2.3.0") ||
                version == Version.Parse("2.4.0") ||
                version == Version.Parse("2.4.1"))
                throw new NotImplementedException();

            // The signing certificate property references only the signer's certificate. The chain
            // is carried in X509Data instead, as the next line sets.
            policy.Generation.IncludeSigningCertificateProperty = InclusionLevel.SigningCertificateOnly;

            // This family puts the whole certification path into X509Data, so a verifier can build
            // the chain from the signature alone.
            policy.Generation.X509DataCertificates = InclusionLevel.WholeChain;
            // The compound OR keeps whatever X509Data fields were already set and adds the subject
            // name.
            policy.Generation.X509DataFields |= X509DataFields.X509SubjectName;

            // all certificates from the certification path must be present in the signature

            var anchor = getIcpBrasilTrustedRootsTemplate1(version);
            // The anchor is fetched after the version checks, so the key is already one of those
            // the roots table supports.
            policy.AddTrustArbitrator(anchor, false);

            // Algorithms come from the same key as the anchor, which keeps roots and algorithms
            // consistent for each policy version.
            var signatureAlgorithms = getIcpBrasilSignatureAlgorithmsTemplate1(version);
            policy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // The digest list is derived from the signature algorithms, so adding a signature
            // algorithm to the table automatically allows its digest.
            policy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));

            return policy;
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Basica ICP-Brasil signature policy.
        /// <para/>
        /// This policy is currently expired. For a valid policy, please, use <see cref="GetAdrBasicaV23"/>.
        /// <para/>
        /// See Portarias 77, 25 and/or 10.
        /// </summary>
        /// <param name="includeSigningTime">If true, includes the signing time signed attribute in the signature; else, omits it.</param>
        /// <returns>The signature policy.</returns>
        [Obsolete("This policy is currently expired. Please use latest version of this policy")]
        public static XmlPolicySpec GetAdrBasicaV22(bool includeSigningTime)
        {
            // The obsolete V22 entry point maps to the key 20.04.7. It still builds a full spec.
            return getAdrBasica(new Version(20, 04, 7), includeSigningTime);
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Basica ICP-Brasil signature policy.
        /// <para/>
        /// This policy is currently expired. For a valid policy, please, use <see cref="GetAdrBasicaV24(bool)"/>.
        /// <para/>
        /// See Portaria DOC-ICP-15.03.
        /// </summary>
        /// <param name="includeSigningTime">If true, includes the signing time signed attribute in the signature; else, omits it.</param>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrBasicaV23(bool includeSigningTime = true)
        {
            // Unlike the obsolete V22 method, this one defaults includeSigningTime to true.
            return getAdrBasica(new Version(2, 4, 2), includeSigningTime);
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Basica ICP-Brasil signature policy.
        /// <para/>
        /// See Portaria DOC-ICP-15.03 v7.8.
        /// </summary>
        /// <param name="includeSigningTime">If true, includes the signing time signed attribute in the signature; else, omits it.</param>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrBasicaV24(bool includeSigningTime = true)
        {
            // Key 2.4.3 selects the V24 identifier and the V2 plus V5 roots.
            return getAdrBasica(new Version(2, 4, 3), includeSigningTime);
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Basica ICP-Brasil signature policy.
        /// </summary>
        /// <param name="includeSigningTime">If true, includes the signing time signed attribute in the signature; else, omits it.</param>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrBasicaV25(bool includeSigningTime = true)
        {
            // Key 2.5.0 selects the V25 identifier, the V5 plus V12 roots, and SHA-256 or SHA-512
            // with RSA.
            return getAdrBasica(new Version(2, 5, 0), includeSigningTime);
        }

        /// <summary>
        /// Builds the timestamped family. It extends the basic settings with a mandatory signature
        /// timestamp whose embedded CMS token is checked by its own CadesPolicySpec. Signing time
        /// is always generated here. The main policy and the timestamp policy trust the same
        /// anchor.
        /// </summary>
        private static XmlPolicySpec getAdrTempo(Version version)
        {
            // The same common base as the other families, so optional transformations match across
            // all versioned policies.
            var policy = getIcpBrasilCommon();

            // Signature policy identifier
            // See http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_2.pdf
            if (version == new Version(20, 04, 7))
            {
                // Key 20.04.7 selects the V22 tempo identifier. The same key also appears in the
                // roots and algorithm tables.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrTempoV22,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_2.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("2nr/Gp4EfViGJ6AkBdWrGzqxzJv7pkT//F107s3vTUo=")
                    )
                };

                // The V22 window uses the same bounds as the basic family's V22 branch.
                policy.SigningPeriodStart = DateTimeOffset.Parse("2014-10-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2018-08-10T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 2))
            {
                // The 2.4.2, 2.4.3 and 2.5.0 branches use the tempo OIDs and URIs, which differ
                // from the basic ones only in the RT part of the document name.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrTempoV23,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_3.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("sof4cJff1Cb24hYslAkC1SD7vzq/LCp3/tYL6yaX5Xg=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2020-01-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 3))
            {
                // Signature policy identifier
                // See https://www.gov.br/iti/pt-br/central-de-conteudo/doc-icp-15-03-versao-7-8-pdf
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrTempoV24,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_4.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("rMMOLjY2xxpsrRH/JAr4XT01U23JoliS5kjMagg/Qrg=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-07-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 5, 0))
            {
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrTempoV25,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_5.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                               DigestAlgorithm.SHA256,
                               Convert.FromBase64String("9k55Ga1KeCyhIZzcklCQ7CXfuJQFlmA485C+NIf/350=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-09-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else
            {
                // Unknown keys throw before any roots are loaded.
                throw new NotImplementedException();
            }

            // The anchor is fetched once and then reused for both the main policy and the
            // timestamp policy below.
            var anchor = getIcpBrasilTrustedRootsTemplate1(version);

            // The signature policy identifier property is mandatory
            policy.Generation.IncludeSignaturePolicyIdentifierProperty = true;
            // Forced on in this family. There is no parameter to omit signing time.
            policy.Generation.IncludeSigningTimeProperty = true;

            // The signing certificate property is mandatory
            policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Must;

            // The signature policy identifier property is also mandatory
            policy.Validation.SignaturePolicyIdentifierProperty = ValidationRequirementLevels.Must;

            if (version == Version.Parse("2.2.0") ||
                version == Version.Parse("2.3.0") ||
                version == Version.Parse("2.4.0") ||
                version == Version.Parse("2.4.1"))
                throw new NotImplementedException();

            // The signature timestamp attribute is mandatory
            policy.Generation.SignatureTimestamp = GenerationRequirementLevels.Must;
            // The signature is rejected at validation if the signature timestamp is missing.
            policy.Validation.SignatureTimestamp = ValidationRequirementLevels.Must;

            // Only the signer's certificate is referenced in the signed properties.
            policy.Generation.IncludeSigningCertificateProperty = InclusionLevel.SigningCertificateOnly;

            // As in the basic family, the full chain goes into X509Data.
            policy.Generation.X509DataCertificates = InclusionLevel.WholeChain;
            policy.Generation.X509DataFields |= X509DataFields.X509SubjectName;

            // The anchor is added to the main policy after all the property settings. Order is
            // free here because the settings do not depend on the arbitrator.
            policy.AddTrustArbitrator(anchor, false);

            // Rules for the CMS inside the signature timestamp token. It must not carry policy,
            // signing time or nested timestamp attributes, and it may carry reference or value
            // attributes. The default AttributeGeneration leaves generation settings as
            // CadesPolicySpec defines them.
            policy.SignatureTimestampPolicy = new CadesPolicySpec
            {
                AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec(),
                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec
                {
                    SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                    SigningTime = ValidationRequirementLevels.MustNot,
                    SignatureTimestamp = ValidationRequirementLevels.MustNot,
                    CompleteCertificateReferences = ValidationRequirementLevels.May,
                    CompleteRevocationReferences = ValidationRequirementLevels.May,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    CertificateValues = ValidationRequirementLevels.May,
                    RevocationValues = ValidationRequirementLevels.May,
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot
                }
            };

            // The same arbitrator instance is shared, so the timestamp signer has to chain to the
            // same roots as the document signer.
            policy.SignatureTimestampPolicy.AddTrustArbitrator(anchor, false);

            // Use safe algorithms for the timestamp imprint
            policy.SignatureTimestampPolicy.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms());
            // Unlike the Completa and Arquivamento families, the timestamp here accepts the
            // library's safe algorithm lists rather than the version table.
            policy.SignatureTimestampPolicy.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms());

            // The per-version table applies only to the XML signature itself in this family.
            var signatureAlgorithms = getIcpBrasilSignatureAlgorithmsTemplate1(version);
            policy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // Digests are derived from the table, for example SHA-256 and SHA-1 for key 2.3.0 if
            // the identifier step allowed it.
            policy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));

            // Returns a spec whose SignatureTimestampPolicy is always set, so callers can tune it
            // without a null check.
            return policy;
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Tempo ICP-Brasil signature policy.
        /// <para/>
        /// This policy is currently expired. For a valid policy, please, use <see cref="GetAdrTempoV23"/>.
        /// <para/>
        /// See Portarias 77, 25 and/or 10.
        /// </summary>
        /// <returns>The signature policy.</returns>
        [Obsolete("This policy is currently expired. Please use latest version of this policy")]
        public static XmlPolicySpec GetAdrTempoV22()
        {
            // The obsolete V22 tempo entry point still builds a usable spec for key 20.04.7.
            return getAdrTempo(new Version(20, 04, 7));
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Tempo ICP-Brasil signature policy.
        /// See Portaria DOC-ICP-15.03.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrTempoV23()
        {
            // Key 2.4.2 selects the V23 tempo identifier and roots V2 plus V5.
            return getAdrTempo(new Version(2, 4, 2));
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Tempo ICP-Brasil signature policy.
        /// See Portaria DOC-ICP-15.03 v7.8.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrTempoV24()
        {
            // Key 2.4.3 shares roots and algorithms with 2.4.2 but has its own identifier and
            // window start.
            return getAdrTempo(new Version(2, 4, 3));
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Tempo ICP-Brasil signature policy.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrTempoV25()
        {
            // Key 2.5.0 selects roots V5 plus V12.
            return getAdrTempo(new Version(2, 5, 0));
        }

        /// <summary>
        /// Builds the complete-references family. It adds certificate and revocation references and
        /// values, and a SigAndRefs timestamp over them, on top of the signature timestamp. Only
        /// 2.4.2, 2.4.3 and 2.5.0 are handled, because this builder has no branch for key 20.04.7.
        /// </summary>
        private static XmlPolicySpec getAdrCompleta(Version version)
        {
            // The common base again, so validation tolerates missing transformation elements the
            // same way as the other families.
            var policy = getIcpBrasilCommon();

            // Signature policy identifier
            // See http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_3.pdf
            if (version == new Version(2, 4, 2))
            {
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrCompletaV23,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_3.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("4VGlNuSCrM6tCCzAr+g1g0EZIq469lv7RMBdvtIK6NE=")
                    )
                };

                // The window is stored alongside the identifier, as in the other builders.
                policy.SigningPeriodStart = DateTimeOffset.Parse("2020-01-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 3))
            {
                // Signature policy identifier
                // See https://www.gov.br/iti/pt-br/central-de-conteudo/doc-icp-15-03-versao-7-8-pdf
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrCompletaV24,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_4.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("4VGlNuSCrM6tCCzAr+g1g0EZIq469lv7RMBdvtIK6NE=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-07-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 5, 0))
            {
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrCompletaV25,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_5.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("pBxvwx70WPYpa13g0H9qJNpeBWcnmlisWPFkK1Q7RlY=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-09-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else
            {
                // Key 20.04.7, which the other two families accept, throws NotImplementedException
                // here.
                throw new NotImplementedException();
            }

            // One anchor for the main policy and both timestamp policies below.
            var anchor = getIcpBrasilTrustedRootsTemplate1(version);

            // The signature policy identifier property is mandatory
            policy.Generation.IncludeSignaturePolicyIdentifierProperty = true;
            policy.Generation.IncludeSigningTimeProperty = true;

            // The signing certificate property is mandatory
            policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Must;

            // The signature policy identifier property is also mandatory
            policy.Validation.SignaturePolicyIdentifierProperty = ValidationRequirementLevels.Must;

            // The signature timestamp attribute is mandatory
            policy.Generation.SignatureTimestamp = GenerationRequirementLevels.Must;
            policy.Validation.SignatureTimestamp = ValidationRequirementLevels.Must;

            // Each generated property is paired with a Must at validation, so a signature produced
            // under this spec also satisfies its own validation rules.
            policy.Generation.IncludeCompleteCertificateReferences = true;
            policy.Validation.CompleteCertificateReferences = ValidationRequirementLevels.Must;
            policy.Generation.IncludeCompleteRevocationReferences = true;
            policy.Validation.CompleteRevocationReferences = ValidationRequirementLevels.Must;
            // A second timestamp, required both when generating and when validating, in addition
            // to the signature timestamp.
            policy.Generation.SigAndRefsTimestamp = GenerationRequirementLevels.Must;
            policy.Validation.SigAndRefsTimestamp = ValidationRequirementLevels.Must;

            // Certificate values and revocation values are embedded as well as referenced. Both
            // are required at validation.
            policy.Generation.IncludeCertificateValues = true;
            policy.Validation.CertificateValues = ValidationRequirementLevels.Must;
            policy.Generation.IncludeRevocationValues = true;
            policy.Validation.RevocationValues = ValidationRequirementLevels.Must;

            policy.Generation.IncludeSigningCertificateProperty = InclusionLevel.SigningCertificateOnly;

            // Unlike the basic and tempo families, X509Data carries only the signing certificate,
            // while the chain travels in the certificate values property set above.
            policy.Generation.X509DataCertificates = InclusionLevel.SigningCertificateOnly;
            // OR-ing keeps the existing fields and adds the subject name.
            policy.Generation.X509DataFields |= X509DataFields.X509SubjectName;

            // The anchor is added to the main policy before the timestamp policies are built, and
            // each gets its own AddTrustArbitrator call.
            policy.AddTrustArbitrator(anchor, false);

            // Rules for the CMS of the signature timestamp token. It must carry its own references
            // and values, and it must not carry policy, signing time or nested timestamps.
            policy.SignatureTimestampPolicy = new CadesPolicySpec
            {
                AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec
                {
                    IncludeCompleteCertificateReferences = true,
                    IncludeCompleteRevocationReferences = true,
                    IncludeCertificateValues = true,
                    IncludeRevocationValues = true
                },

                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec
                {
                    SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                    SigningTime = ValidationRequirementLevels.MustNot,
                    SignatureTimestamp = ValidationRequirementLevels.MustNot,
                    CompleteCertificateReferences = ValidationRequirementLevels.Must,
                    CompleteRevocationReferences = ValidationRequirementLevels.Must,
                    CertificateValues = ValidationRequirementLevels.Must,
                    RevocationValues = ValidationRequirementLevels.Must,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot
                }
            };

            // The shared anchor means timestamp authorities must chain to the same
            // version-specific roots.
            policy.SignatureTimestampPolicy.AddTrustArbitrator(anchor, false);

            // Same attribute rules as the signature timestamp, but held in a separate
            // CadesPolicySpec instance, so changing one later does not change the other.
            policy.SigAndRefsTimestampPolicy = new CadesPolicySpec
            {
                AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec
                {
                    IncludeCompleteCertificateReferences = true,
                    IncludeCompleteRevocationReferences = true,
                    IncludeCertificateValues = true,
                    IncludeRevocationValues = true
                },

                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec
                {
                    SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                    SigningTime = ValidationRequirementLevels.MustNot,
                    SignatureTimestamp = ValidationRequirementLevels.MustNot,
                    CompleteCertificateReferences = ValidationRequirementLevels.Must,
                    CompleteRevocationReferences = ValidationRequirementLevels.Must,
                    CertificateValues = ValidationRequirementLevels.Must,
                    RevocationValues = ValidationRequirementLevels.Must,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot
                }
            };

            // The third use of the same arbitrator reference.
            policy.SigAndRefsTimestampPolicy.AddTrustArbitrator(anchor, false);

            // Unlike getAdrTempo, both timestamp policies here use the version table instead of
            // the safe-algorithm lists.
            var signatureAlgorithms = getIcpBrasilSignatureAlgorithmsTemplate1(version);
            policy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // The main policy's digests are derived from its signature algorithms, as in the other
            // builders.
            policy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));
            policy.SignatureTimestampPolicy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // Each timestamp policy gets its own copy of the entries through AddRange, taken from
            // the same list.
            policy.SignatureTimestampPolicy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));
            policy.SigAndRefsTimestampPolicy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // The SigAndRefs timestamp gets the same algorithm set as the signature timestamp.
            policy.SigAndRefsTimestampPolicy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));

            // The returned spec has both SignatureTimestampPolicy and SigAndRefsTimestampPolicy
            // set.
            return policy;
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Completa ICP-Brasil signature policy.
        /// See Portaria DOC-ICP-15.03.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrCompletaV23()
        {
            // Key 2.4.2 selects the V23 completa identifier.
            return getAdrCompleta(new Version(2, 4, 2));
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Completa ICP-Brasil signature policy.
        /// See Portaria DOC-ICP-15.03 v7.8.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrCompletaV24()
        {
            // Key 2.4.3 selects the V24 completa identifier with roots V2 plus V5.
            return getAdrCompleta(new Version(2, 4, 3));
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Completa ICP-Brasil signature policy.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrCompletaV25()
        {
            // Key 2.5.0 selects the V25 completa identifier with roots V5 plus V12.
            return getAdrCompleta(new Version(2, 5, 0));
        }

        /// <summary>
        /// Builds the archival family. It generates references, values and an archive timestamp.
        /// The branches test 2.5.0 first and 2.4.2 last, but because each key matches at most one
        /// branch, the order does not change the result.
        /// </summary>
        private static XmlPolicySpec getAdrArquivamento(Version version)
        {
            // The same common base as the other families.
            var policy = getIcpBrasilCommon();

            // Signature policy identifier
            // See http://politicas.icpbrasil.gov.br/PA_AD_AA_v2_3.pdf
            if (version == new Version(2, 5, 0))
            {
                // Key 2.5.0 selects the V25 archival OID, DER URI and hash.
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrArquivamentoV25,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_AA_v2_5.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("JMVqozU+wVzJc8Emc+P1Y0JXm2nIUZ3VDn1HohjVoEg=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-09-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 3))
            {
                // Signature policy identifier
                // See https://www.gov.br/iti/pt-br/central-de-conteudo/doc-icp-15-03-versao-7-8-pdf
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrArquivamentoV24,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_AA_v2_4.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("l33hmq3sPQnamQ5+LARW8xiN18KeMs9rF8ZPNEuMlvc=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2021-07-10T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else if (version == new Version(2, 4, 2))
            {
                policy.PolicyId = new XmlPolicyIdentifier
                {
                    SigPolicyId = Oids.IcpBrasil.XadesAdrArquivamentoV23,
                    SigPolicyUri = "http://politicas.icpbrasil.gov.br/PA_AD_AA_v2_3.der",
                    SigPolicyHash = new DigestAlgorithmAndValue(
                        DigestAlgorithm.SHA256,
                        Convert.FromBase64String("hzL33EVsZxg/flxQR9HKhxbkjrpP2BLHihj+h1H0Vyg=")
                    )
                };

                policy.SigningPeriodStart = DateTimeOffset.Parse("2020-01-01T00:00:00-03:00");
                policy.SigningPeriodEnd = DateTimeOffset.Parse("2021-10-02T00:00:00-03:00");
            }
            else
            {
                // Only 2.5.0, 2.4.3 and 2.4.2 are handled. Anything else throws before roots are
                // fetched.
                throw new NotImplementedException();
            }

            // Fetched once and then shared by the main and archive timestamp policies.
            var anchor = getIcpBrasilTrustedRootsTemplate1(version);

            // The signature policy identifier property is mandatory
            policy.Generation.IncludeSignaturePolicyIdentifierProperty = true;
            // Signing time is always generated in this family.
            policy.Generation.IncludeSigningTimeProperty = true;

            // The signing certificate property is mandatory
            policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Must;

            // The signature policy identifier property is also mandatory
            policy.Validation.SignaturePolicyIdentifierProperty = ValidationRequirementLevels.Must;

            // References and values are generated, but unlike getAdrCompleta no validation level
            // is set for them here. Only the archive timestamp gets a Must.
            policy.Generation.IncludeCompleteCertificateReferences = true;
            policy.Generation.IncludeCompleteRevocationReferences = true;
            policy.Generation.IncludeCertificateValues = true;
            policy.Generation.IncludeRevocationValues = true;
            // The archive timestamp is required on both the generation side and the validation
            // side.
            policy.Generation.ArchiveTimestamp = GenerationRequirementLevels.Must;
            policy.Validation.ArchiveTimestamp = ValidationRequirementLevels.Must;

            policy.Generation.IncludeSigningCertificateProperty = InclusionLevel.SigningCertificateOnly;

            // Only the signing certificate goes in X509Data, as in the completa family.
            policy.Generation.X509DataCertificates = InclusionLevel.SigningCertificateOnly;
            policy.Generation.X509DataFields |= X509DataFields.X509SubjectName;

            // The main policy gets the version's roots.
            policy.AddTrustArbitrator(anchor, false);

            // Rules for the CMS inside the archive timestamp token. It must carry references and
            // values, and it must not carry policy, signing time or any timestamp attribute of its
            // own.
            policy.ArchiveTimestampPolicy = new CadesPolicySpec
            {
                AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec
                {
                    IncludeCompleteCertificateReferences = true,
                    IncludeCompleteRevocationReferences = true,
                    IncludeCertificateValues = true,
                    IncludeRevocationValues = true
                },

                AttributeValidation = new CadesPolicySpec.AttributeValidationSpec
                {
                    SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
                    SigningTime = ValidationRequirementLevels.MustNot,
                    SignatureTimestamp = ValidationRequirementLevels.MustNot,
                    CompleteCertificateReferences = ValidationRequirementLevels.Must,
                    CompleteRevocationReferences = ValidationRequirementLevels.Must,
                    CertificateValues = ValidationRequirementLevels.Must,
                    RevocationValues = ValidationRequirementLevels.Must,
                    CadesCTimeStamp = ValidationRequirementLevels.MustNot,
                    ArchiveTimestamp = ValidationRequirementLevels.MustNot
                }
            };

            // The archive timestamp signer must chain to the same roots as the document signer.
            policy.ArchiveTimestampPolicy.AddTrustArbitrator(anchor, false);

            // The version table drives the algorithms of both the signature and the archive
            // timestamp.
            var signatureAlgorithms = getIcpBrasilSignatureAlgorithmsTemplate1(version);
            policy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            policy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));
            policy.ArchiveTimestampPolicy.SignatureAlgorithms.AddRange(signatureAlgorithms);
            // The timestamp digests are derived from its signature algorithms in the same way as
            // the main policy's.
            policy.ArchiveTimestampPolicy.DigestAlgorithms.AddRange(signatureAlgorithms.Select(x => x.DigestAlgorithm));

            // The returned spec has ArchiveTimestampPolicy set.
            return policy;
        }

        /// <summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Arquivamento ICP-Brasil signature policy.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrArquivamentoV23()
        {
            // Key 2.4.2 selects the V23 archival identifier.
            return getAdrArquivamento(new Version(2, 4, 2));
        }

        ///<summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Arquivamento ICP-Brasil signature policy.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrArquivamentoV24()
        {
            // Key 2.4.3 selects the V24 archival identifier.
            return getAdrArquivamento(new Version(2, 4, 3));
        }

        ///<summary>
        /// Gets an <see cref="XmlPolicySpec"/> for a XAdES-A-Arquivamento ICP-Brasil signature policy.
        /// </summary>
        /// <returns>The signature policy.</returns>
        public static XmlPolicySpec GetAdrArquivamentoV25()
        {
            // Key 2.5.0 selects the V25 archival identifier, roots V5 plus V12, and SHA-256 or
            // SHA-512 with RSA.
            return getAdrArquivamento(new Version(2, 5, 0));
        }
    }
}
