/*
 * Describes what a CAdES signature must meet when it is produced or checked: accepted digest and
 * signature algorithms, attributes to generate, attributes to require on validation, policy
 * identity, signing window, grace periods and failure severities. Each CadesPolicySpec answers
 * trust questions by forwarding to its private LinkedTrustArbitrator, and it may hold four nested
 * CadesPolicySpec objects that govern the timestamps inside a signature. The generic factories
 * build each CAdES level through getCommon and then fillDefaultTimestampPolicies. The PkiBrazil
 * and PkiItaly classes start from shared base builders and then set identity, algorithms, roots
 * and periods. Callers take a spec, adjust it, attach arbitrators, then call CheckIntegrity.
 */
using System;
using System.Collections.Generic;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Cades
{
	/// <summary>
	/// Define os requisitos que uma assinatura CAdES deve atender (algoritmos desejáveis, atributos
	/// a serem gerados, validações a serem feitas).
	/// </summary>
	public class CadesPolicySpec : ITrustArbitrator
	{
		/// <summary>
		/// Identificador da política (OID).
		/// </summary>
		public string PolicyOid { get; set; }
		/// <summary>
		/// <para>Resumo criptográfico do documento descrevendo a política e o algoritmo para obtenção do resumo
		/// criptográfico (se aplica a políticas que contêm OID).
		/// </para>
		/// </summary>
		public DigestAlgorithmAndValue PolicyDigest { get; set; }
		/// <summary>
		/// Localização da política (se aplica a políticas que contêm OID).
		/// </summary>
		public Uri PolicyUri { get; set; }
		/// <summary>
		/// Início do período de assinatura da política, na data/hora em que a assinatura é gerada (se aplica a
		/// políticas que contêm OID).
		/// </summary>
		public DateTimeOffset SigningPeriodStart { get; set; }
		/// <summary>
		/// Fim do período de assinatura da política, na data/hora em que a assinatura é gerada (se aplica a
		/// políticas que contêm OID).
		/// </summary>
		public DateTimeOffset SigningPeriodEnd { get; set; }
		/// <summary>
		/// Lista de algoritmos de resumo criptográfico desejáveis. Se empty, qualquer algoritmo pode ser usado.
		/// </summary>
		public List<DigestAlgorithm> DigestAlgorithms { get; set; }
		/// <summary>
		/// Lista de algoritmos de assinatura desejáveis. Se empty, qualquer algoritmo pode ser usado.
		/// </summary>
		public List<SignatureAlgorithm> SignatureAlgorithms { get; set; }
		/// <summary>
		/// Especificação dos atributos que devem ser gerados.
		/// </summary>
		public AttributeGenerationSpec AttributeGeneration { get; set; }
		/// <summary>
		/// Especificação das validações a realizar.
		/// </summary>
		public AttributeValidationSpec AttributeValidation { get; set; }
		/// <summary>
		/// Força que o atributo SigningCertificate seja gerado com o algoritmo SHA-1, uma prática abandonada mas
		/// ainda usada em algumas políticas legadas.
		/// </summary>
		public bool ForceSigningCertificateV1 { get; set; }
		/// <summary>
		/// Data limite de revogação a ser considerada em uma assinatura que contenha RevocationValues, geralmente
		/// a data da assinatura de CAdES-X Tipo 1; a revogação só é considerada válida se tiver sido feita
		/// anteriormente a esta data.
		/// </summary>
		public DateTimeOffset RevocationDate { get; set; }
		/// <summary>
		/// Catálogo para obter o período de graça para certificados em função da AC e dos períodos de iminência
		/// informados no atributo CommitmentTypeIndication usado na assinatura.
		/// </summary>
		public IGracePeriodCatalog GracePeriodCatalog { get; set; }
		/// <summary>
		/// Maps each ValidationItemTypes value to the severity applied when that check fails.
		/// SetFailureLevel and GetFailureLevel are the public way in; being internal, the
		/// dictionary can also be read directly by other code in the assembly. The constructor
		/// seeds three entries with Ignore, and any other item yields whatever
		/// FailureLevelDictionary returns for a key that was never assigned.
		/// </summary>
		internal FailureLevelDictionary ValidationLevels { get; set; }
		/// <summary>
		/// Política para validação do timestamp da assinatura (atributo signature-time-stamp); se nulo, valem
		/// as mesmas regras da assinatura (inclusive algoritmos e outros atributos).
		/// </summary>
		public CadesPolicySpec SignatureTimestampPolicy { get; set; }
		/// <summary>
		/// Política para validação do timestamp do CAdES-C (atributo time-stamped-cert-crls-references); se
		/// nulo, valem as mesmas regras da assinatura (inclusive algoritmos e outros atributos).
		/// </summary>
		public CadesPolicySpec CadesCTimestampPolicy { get; set; }
		/// <summary>
		/// Política para validação do timestamp de arquivamento anterior (atributo archive-time-stamp também
		/// parcialmente); se nulo, valem as mesmas regras da assinatura (inclusive algoritmos e outros
		/// atributos).
		/// </summary>
		public CadesPolicySpec PreviousArchiveTimestampPolicy { get; set; }
		/// <summary>
		/// Política para validação do timestamp de arquivamento atual (atributo archive-time-stamp completo); se
		/// nulo, valem as mesmas regras da assinatura (inclusive algoritmos e outros atributos).
		/// </summary>
		public CadesPolicySpec CurrentArchiveTimestampPolicy { get; set; }

		/// <summary>
		/// Initializes a new instance of CadesPolicySpec.
		/// </summary>
		public CadesPolicySpec()
		{
			// Both algorithm lists start empty, which the property comments treat as accepting any
			// algorithm. The factories depend on the lists already existing: they call Add on
			// them, or use collection initializers, which add to the existing list instead of
			// replacing it.
			DigestAlgorithms = new List<DigestAlgorithm>();
			SignatureAlgorithms = new List<SignatureAlgorithm>();
			// Installs a zero grace period so GracePeriodCatalog is never null on a fresh
			// instance. A later SetGracePeriod call or a direct assignment replaces this catalog
			// entirely.
			SetGracePeriod(TimeSpan.Zero);
			// Must exist before the three assignments below, which write through its indexer.
			ValidationLevels = new FailureLevelDictionary();
			// Three findings are set to Ignore so that by default they do not count against a
			// signature: revocation data issued before the grace period, and unknown signed or
			// unsigned attributes. SetFailureLevel can raise any of them again.
			ValidationLevels[ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod] = ValidationFailureLevels.Ignore;
			ValidationLevels[ValidationItemTypes.UnknownSignedAttributesPresent] = ValidationFailureLevels.Ignore;
			ValidationLevels[ValidationItemTypes.UnknownUnsignedAttributesPresent] = ValidationFailureLevels.Ignore;
			// Every trust method in this class dereferences this chain, and so does
			// CheckIntegrity. It is created here, so a policy built with object-initializer syntax
			// in the factories already has it when the factory calls AddTrustArbitrator
			// afterwards.
			linkedTrustArbitrator = new LinkedTrustArbitrator();
		}

		/// <summary>
		/// Clear trust anchors
		/// </summary>
		/// <param name="propagateToTimestampPolicies">
		/// <c>true</c> to propagate to timestamp policies
		/// </param>
		public void ClearTrustArbitrator(bool propagateToTimestampPolicies = false)
		{
			// Empties only this policy's own chain. With propagation on, each nested timestamp
			// policy that is not null is cleared with propagation off, so the reset reaches
			// exactly one level down. Nested policies that are null are skipped, not created, and
			// a timestamp policy's own nested policies keep their arbitrators.
			linkedTrustArbitrator.Clear();
			if (propagateToTimestampPolicies)
			{
				if (SignatureTimestampPolicy != null)
				{
					// Passing false stops the recursion here. A nested policy that holds further
					// nested policies keeps those untouched.
					SignatureTimestampPolicy.ClearTrustArbitrator(false);
				}
				if (CadesCTimestampPolicy != null)
				{
					CadesCTimestampPolicy.ClearTrustArbitrator(false);
				}
				if (PreviousArchiveTimestampPolicy != null)
				{
					PreviousArchiveTimestampPolicy.ClearTrustArbitrator(false);
				}
				if (CurrentArchiveTimestampPolicy != null)
				{
					CurrentArchiveTimestampPolicy.ClearTrustArbitrator(false);
				}
			}
		}

		/// <summary>
		/// Add custom trust arbitrator.
		/// </summary>
		/// <param name="arbitrator">
		/// The trust arbitrator.
		/// </param>
		/// <param name="propagateToTimestampPolicies">
		/// <c>true</c> to propagate to timestamp policies
		/// </param>
		public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false)
		{
			// Appends to this policy's chain first, then, if asked, to each nested timestamp
			// policy that is not null, without further propagation. Only nested policies that
			// exist at call time are reached, so a timestamp policy assigned afterwards starts
			// without this arbitrator. For that reason the PkiBrazil archive factories add the
			// root to their later-built SignatureTimestampPolicy with a separate call.
			linkedTrustArbitrator.Add(arbitrator);
			if (propagateToTimestampPolicies)
			{
				if (SignatureTimestampPolicy != null)
				{
					// False keeps the fan-out to one level, mirroring ClearTrustArbitrator.
					SignatureTimestampPolicy.AddTrustArbitrator(arbitrator, false);
				}
				if (CadesCTimestampPolicy != null)
				{
					CadesCTimestampPolicy.AddTrustArbitrator(arbitrator, false);
				}
				if (PreviousArchiveTimestampPolicy != null)
				{
					PreviousArchiveTimestampPolicy.AddTrustArbitrator(arbitrator, false);
				}
				if (CurrentArchiveTimestampPolicy != null)
				{
					CurrentArchiveTimestampPolicy.AddTrustArbitrator(arbitrator, false);
				}
			}
		}

		/// <summary>
		/// Add custom trust arbitrators.
		/// </summary>
		/// <param name="arbitrators">
		/// The trust arbitrators.
		/// </param>
		public void AddTrustArbitrator(params ITrustArbitrator[] arbitrators)
		{
			// Adds the given arbitrators to this policy only; this overload never touches the
			// nested timestamp policies. Called with a single arbitrator and no flag, neither
			// overload propagates. getCommon and the PkiItaly factory attach arbitrators in
			// exactly that way. What an empty array does is decided by LinkedTrustArbitrator.Add.
			linkedTrustArbitrator.Add(arbitrators);
		}

		/// <summary>
		/// Chain consulted by IsRootTrusted and GetCertificateStore and inspected by
		/// CheckIntegrity. Since it is private, the Add and Clear methods above are the only way
		/// outside code can change which arbitrators a policy uses.
		/// </summary>
		private LinkedTrustArbitrator linkedTrustArbitrator;

		/// <summary>
		/// Establece um período de graça único para todos os certificados.
		/// </summary>
		/// <param name="gracePeriod">um TimeSpan representando o período desejado</param>
		public void SetGracePeriod(TimeSpan gracePeriod)
		{
			// Gives every certificate the same period, whatever its CA or the commitment type,
			// because the catalog is static. To vary the period per CA, assign a different
			// IGracePeriodCatalog to GracePeriodCatalog instead. Any catalog set earlier is
			// discarded, including a custom one.
			GracePeriodCatalog = new StaticGracePeriodCatalog(gracePeriod);
		}

		/// <summary>
		/// Establece um indicador de falha de validação.
		/// </summary>
		/// <param name="failureType">o indicador de falha de validação</param>
		/// <param name="level">o nível de severidade</param>
		public void SetFailureLevel(ValidationItemTypes failureType, ValidationFailureLevels level)
		{
			// Overwrites any earlier level for the same item, including the three Ignore defaults
			// written by the constructor.
			ValidationLevels[failureType] = level;
		}

		/// <summary>
		/// Obtém o nível de severidade de um indicador de falha.
		/// </summary>
		/// <param name="failureType">o indicador de falha</param>
		/// <returns>o nível de severidade</returns>
		public ValidationFailureLevels GetFailureLevel(ValidationItemTypes failureType)
		{
			// Reads through the dictionary indexer. For an item that was never set, the result is
			// whatever FailureLevelDictionary returns for a missing key.
			return ValidationLevels[failureType];
		}

		/// <summary>
		/// Verifica se a configuração é consistente (atributos dependentes e âncoras de confiança).
		/// </summary>
		public void CheckIntegrity()
		{
			// Each rule throws a plain Exception with a localized message at the first
			// inconsistency, so the order of the checks decides which message the caller sees.
			// AttributeGeneration must be assigned before the call, because the constructor leaves
			// it null. Example: CadesCTimeStamp = Must with SignatureTimestamp = DontInclude fails
			// at the first inner check, before either reference flag is looked at.
			if (AttributeGeneration.CadesCTimeStamp != GenerationRequirementLevels.DontInclude)
			{
				if (AttributeGeneration.SignatureTimestamp == GenerationRequirementLevels.DontInclude)
				{
					throw new Exception(Strings.CadesPolicySpec.CadesCOnSignatureCheckIntegrity);
				}
				// A CAdES-C timestamp also needs both complete-reference attributes. The
				// certificate flag is checked before the revocation flag, so with both false the
				// certificate message wins.
				if (!AttributeGeneration.IncludeCompleteCertificateReferences)
				{
					throw new Exception(Strings.CadesPolicySpec.CadesCOnCertRefsCheckIntegrity);
				}
				if (!AttributeGeneration.IncludeCompleteRevocationReferences)
				{
					throw new Exception(Strings.CadesPolicySpec.CadesCOnRevRefsCheckIntegrity);
				}
			}

			// CertCrlsReferencesTimestamp has the same reference requirements as CadesCTimeStamp,
			// but unlike it does not demand a signature timestamp. Any value other than
			// DontInclude, May included, triggers these checks.
			if (AttributeGeneration.CertCrlsReferencesTimestamp != GenerationRequirementLevels.DontInclude)
			{
				if (!AttributeGeneration.IncludeCompleteCertificateReferences)
				{
					throw new Exception(Strings.CadesPolicySpec.CertificateReferencesAttributeRequiresCompleteCertificateReferences);
				}
				if (!AttributeGeneration.IncludeCompleteRevocationReferences)
				{
					throw new Exception(Strings.CadesPolicySpec.CertificateReferencesAttributeRequiresCompleteRevocationReferences);
				}
			}

			// Embedding certificate values without complete certificate references is rejected.
			// The reverse, references without values, is accepted, as in GetCadesC and
			// GetCadesXType1.
			if (AttributeGeneration.IncludeCertificateValues && !AttributeGeneration.IncludeCompleteCertificateReferences)
			{
				throw new Exception(Strings.CadesPolicySpec.CertificateValuesRequireReferences);
			}

			// Applies the same pairing rule to revocation values and complete revocation
			// references.
			if (AttributeGeneration.IncludeRevocationValues && !AttributeGeneration.IncludeCompleteRevocationReferences)
			{
				throw new Exception(Strings.CadesPolicySpec.RevocationValuesRequireReferences);
			}

			// Runs last, so a policy without arbitrators still reports its attribute errors first.
			// The generic factories always pass this check, because getCommon adds an arbitrator.
			// A policy after ClearTrustArbitrator fails here until an arbitrator is added again.
			if (!K.ListAny<ITrustArbitrator>(linkedTrustArbitrator.Arbitrators))
			{
				throw new Exception(Strings.CadesPolicySpec.AnchorsRequired);
			}
		}

		/// <summary>
		/// Verify if a root certificate is trusted.
		/// </summary>
		/// <param name="root">
		/// The root certificate.
		/// </param>
		/// <param name="dateReference">
		/// The date reference.
		/// </param>
		/// <param name="vr">
		/// ValidationResults to receive verification details.
		/// </param>
		/// <returns>
		/// <c>true</c> if is the root certificate trusted; otherwise, <c>false</c>.
		/// </returns>
		public virtual bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
		{
			// Delegates entirely to the linked chain, which decides how several arbitrators
			// combine and what vr ends up holding. Being virtual, this can be overridden to change
			// the trust decision while keeping the rest of the policy.
			return linkedTrustArbitrator.IsRootTrusted(root, dateReference, out vr);
		}

		/// <summary>
		/// Obtain certificate store containing all trusted roots.
		/// </summary>
		/// <returns>
		/// The certificate store.
		/// </returns>
		public ICertificateStore GetCertificateStore()
		{
			// Also delegates to this policy's own chain. The returned store therefore reflects
			// only the arbitrators added here, not those held by the nested timestamp policies.
			return linkedTrustArbitrator.GetCertificateStore();
		}

		/// <summary>
		/// Shared starting point for the generic factories and for the default timestamp policies.
		/// Each call returns a new instance with its own lists and its own chain, holding only the
		/// arbitrator given. AttributeGeneration and AttributeValidation are left null, so every
		/// caller sets both right after.
		/// </summary>
		private static CadesPolicySpec getCommon(ITrustArbitrator arbitrator)
		{
			// The collection initializers call Add on the lists the constructor created rather
			// than assigning new lists. SHA256 and SHA256WithRSA therefore become the first
			// entries.
			var ret = new CadesPolicySpec
			{
				DigestAlgorithms = { DigestAlgorithm.SHA256 },
				SignatureAlgorithms = { SignatureAlgorithm.SHA256WithRSA },
			};
			// The safe sets from DigestAlgorithm and SignatureAlgorithm are appended after the
			// preferred entry. Their contents come from those classes, so the final lists follow
			// whatever GetSafeAlgorithms returns.
			ret.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms());
			ret.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms());
			// Added without propagation; the new policy has no nested timestamp policies yet.
			ret.AddTrustArbitrator(arbitrator);
			return ret;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-BES.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesBes(ITrustArbitrator arbitrator = null)
		{
			// A null argument falls back to TrustArbitrators.Windows. The same arbitrator is then
			// passed to every timestamp policy created below, so the main and timestamp policies
			// trust the same roots.
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			// getCommon supplies the algorithms and the arbitrator. Both specs are assigned right
			// after because getCommon leaves them null.
			var policy = getCommon(arbitrator);

			// BES generates no timestamps, references, values or archive stamp, and embeds the
			// whole chain and CRLs in SignedData. IncludeSigningTime is switched off here,
			// overriding the constructor default of true. IncludeSigningCertificateAttribute keeps
			// its constructor value of true. With everything else excluded, all of
			// CheckIntegrity's attribute rules pass.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				IncludeSigningTime = false,
				SignatureTimestamp = GenerationRequirementLevels.DontInclude, //must not
				IncludeCompleteCertificateReferences = false,
				IncludeCompleteRevocationReferences = false,
				CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificateValues = false,
				IncludeRevocationValues = false,
				IncludeCertificatesInSignedData = InclusionLevel.WholeChain, // should
				IncludeCrlsInSignedData = true, // should
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
			};
			// A bare validation spec requires only the signing certificate attribute, set to Must
			// by its constructor. Every other attribute keeps its default level.
			policy.AttributeValidation = new AttributeValidationSpec();

			// BES assigns no timestamp policy of its own, so all four nested policies come from
			// the defaults. Each is built by getCommon with the same arbitrator and empty
			// generation and validation specs.
			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-T.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesT(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);

			// T differs from BES only in requiring the signature timestamp. References, values and
			// archive stamps stay off, so CheckIntegrity can only fail on the arbitrator check.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				IncludeSigningTime = false, // should
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = false,
				IncludeCompleteRevocationReferences = false,
				CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificateValues = false,
				IncludeRevocationValues = false,
				IncludeCertificatesInSignedData = InclusionLevel.WholeChain,
				IncludeCrlsInSignedData = true, // should
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
			};
			// On validation the signature timestamp is mandatory and SigningTime is optional.
			// Attributes not named keep the AttributeValidationSpec defaults, with
			// SigningCertificateAttribute at Must.
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SigningTime = ValidationRequirementLevels.May,
				SignatureTimestamp = ValidationRequirementLevels.Must,
			};

			// Built explicitly, so fillDefaultTimestampPolicies leaves it alone. Its specs are
			// empty, the same content the default would give. The other three nested policies
			// still come from the defaults.
			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec();
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec();

			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-C.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesC(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);
			// C adds both complete-reference attributes to the T setup, but no values and no
			// CAdES-C timestamp. IncludeSigningTime is not assigned, so it stays true from the
			// constructor, unlike in BES and T, which turn it off. IncludeCertificateValues and
			// IncludeRevocationValues are left unassigned and are therefore false.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificatesInSignedData = InclusionLevel.WholeChain,
				IncludeCrlsInSignedData = true,
			};
			// Validation requires the timestamp and both reference attributes. SigningTime keeps
			// its default level here, unlike in GetCadesT, where it is set to May.
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SignatureTimestamp = ValidationRequirementLevels.Must,
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
			};

			// The signature timestamp must itself carry complete certificate and revocation
			// references, and its validation spec demands both. With both flags true and an
			// arbitrator from getCommon, this nested policy would also pass CheckIntegrity.
			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
			};
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
			};

			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-X Long.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesXLong(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);
			// X Long adds certificate and revocation values on top of C. SignedData is trimmed to
			// the signing certificate with no CRLs, and the chain and revocation data are carried
			// by the values attributes switched on here. Because the references are on, the values
			// pass both pairing rules in CheckIntegrity.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly,
				IncludeCrlsInSignedData = false,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			// All five attributes the generation side produces are required on validation, in
			// addition to the signing certificate attribute from the spec's constructor.
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SignatureTimestamp = ValidationRequirementLevels.Must,
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			// The signature timestamp is held to the same reference and value requirements as the
			// signature itself, on both generation and validation.
			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-X Tipo 1.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesXType1(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);
			// Type 1 requires a CAdES-C timestamp. CheckIntegrity accepts this because
			// SignatureTimestamp is Must and both reference flags are true. Values are off, so
			// unlike X Long the certificates and revocation data are neither embedded in
			// attributes nor in SignedData beyond the signing certificate.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				CadesCTimeStamp = GenerationRequirementLevels.Must,
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly,
				IncludeCrlsInSignedData = false,
				IncludeCertificateValues = false,
				IncludeRevocationValues = false,
			};
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SignatureTimestamp = ValidationRequirementLevels.Must,
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CadesCTimeStamp = ValidationRequirementLevels.Must,
			};

			// References are required on the signature timestamp, while its values are explicitly
			// switched off to match the main policy.
			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = false,
				IncludeRevocationValues = false,
			};
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
			};

			// The CAdES-C timestamp gets its own policy that generates no references or values.
			// Its bare validation spec requires only the signing certificate attribute of that
			// timestamp.
			policy.CadesCTimestampPolicy = getCommon(arbitrator);
			policy.CadesCTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = false,
				IncludeCompleteRevocationReferences = false,
				IncludeCertificateValues = false,
				IncludeRevocationValues = false,
			};
			policy.CadesCTimestampPolicy.AttributeValidation = new AttributeValidationSpec();

			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}
		/// <summary>
		/// Combines X Type 1 and X Long: a CAdES-C timestamp plus certificate and revocation
		/// values, with references on, so every pairing rule in CheckIntegrity holds. Only the
		/// current and previous archive policies are left to fillDefaultTimestampPolicies.
		/// </summary>
		public static CadesPolicySpec GetCadesXLongType1(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				CadesCTimeStamp = GenerationRequirementLevels.Must,
				ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
				IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly,
				IncludeCrlsInSignedData = false,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SignatureTimestamp = ValidationRequirementLevels.Must,
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CadesCTimeStamp = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			// This CAdES-C timestamp policy generates references and values like the signature
			// timestamp policy. Its validation spec is bare, though, so when checking, only the
			// signing certificate attribute is required of that timestamp.
			policy.CadesCTimestampPolicy = getCommon(arbitrator);
			policy.CadesCTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.CadesCTimestampPolicy.AttributeValidation = new AttributeValidationSpec();

			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Obtém a política de assinatura no padrão CAdES-A.
		/// </summary>
		/// <param name="arbitrator">
		/// <para>The trust arbitrator (<see cref="TrustArbitrators.Windows"/> if not informed).</para>
		/// </param>
		/// <returns>a política de assinatura</returns>
		public static CadesPolicySpec GetCadesA(ITrustArbitrator arbitrator = null)
		{
			if (arbitrator == null)
			{
				arbitrator = TrustArbitrators.Windows;
			}
			var policy = getCommon(arbitrator);
			// A switches on every generation flag, including the archive timestamp. With
			// CadesCTimeStamp at Must, CheckIntegrity needs the signature timestamp and both
			// reference flags, and all of them are set.
			policy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeFullPathReferenceInSigningCertificateAttribute = false,
				SignatureTimestamp = GenerationRequirementLevels.Must,
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				CadesCTimeStamp = GenerationRequirementLevels.Must,
				ArchiveTimestamp = GenerationRequirementLevels.Must,
				IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly,
				IncludeCrlsInSignedData = false,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			// Validation mirrors generation, and SigningTime is accepted but not required.
			policy.AttributeValidation = new AttributeValidationSpec
			{
				SigningTime = ValidationRequirementLevels.May,
				SignatureTimestamp = ValidationRequirementLevels.Must,
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CadesCTimeStamp = ValidationRequirementLevels.Must,
				ArchiveTimestamp = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			policy.SignatureTimestampPolicy = getCommon(arbitrator);
			policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			policy.CadesCTimestampPolicy = getCommon(arbitrator);
			policy.CadesCTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.CadesCTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			// Generation for the current and previous archive timestamps is identical. On
			// validation the current one requires only the references, while the previous one
			// below also requires both values.
			policy.CurrentArchiveTimestampPolicy = getCommon(arbitrator);
			policy.CurrentArchiveTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.CurrentArchiveTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
			};

			policy.PreviousArchiveTimestampPolicy = getCommon(arbitrator);
			policy.PreviousArchiveTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec
			{
				IncludeCompleteCertificateReferences = true,
				IncludeCompleteRevocationReferences = true,
				IncludeCertificateValues = true,
				IncludeRevocationValues = true,
			};
			policy.PreviousArchiveTimestampPolicy.AttributeValidation = new AttributeValidationSpec
			{
				CompleteCertificateReferences = ValidationRequirementLevels.Must,
				CompleteRevocationReferences = ValidationRequirementLevels.Must,
				CertificateValues = ValidationRequirementLevels.Must,
				RevocationValues = ValidationRequirementLevels.Must,
			};

			// All four nested policies were assigned above, so for this factory the call finds
			// nothing null and creates nothing.
			fillDefaultTimestampPolicies(policy, arbitrator);

			return policy;
		}

		/// <summary>
		/// Fills only the nested timestamp policies that are still null, each with a fresh
		/// getCommon instance and empty specs. A factory that assigned one beforehand keeps it.
		/// Each default gets the given arbitrator, and because getCommon returns separate
		/// instances, no lists or chains are shared. The PkiBrazil and PkiItaly factories never
		/// call this, so their unset nested policies stay null.
		/// </summary>
		private static void fillDefaultTimestampPolicies(CadesPolicySpec policy, ITrustArbitrator arbitrator)
		{
			if (policy.SignatureTimestampPolicy == null)
			{
				policy.SignatureTimestampPolicy = getCommon(arbitrator);
				policy.SignatureTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec();
				policy.SignatureTimestampPolicy.AttributeValidation = new AttributeValidationSpec();
			}
			if (policy.CadesCTimestampPolicy == null)
			{
				policy.CadesCTimestampPolicy = getCommon(arbitrator);
				policy.CadesCTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec();
				policy.CadesCTimestampPolicy.AttributeValidation = new AttributeValidationSpec();
			}
			if (policy.CurrentArchiveTimestampPolicy == null)
			{
				policy.CurrentArchiveTimestampPolicy = getCommon(arbitrator);
				policy.CurrentArchiveTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec();
				policy.CurrentArchiveTimestampPolicy.AttributeValidation = new AttributeValidationSpec();
			}
			if (policy.PreviousArchiveTimestampPolicy == null)
			{
				policy.PreviousArchiveTimestampPolicy = getCommon(arbitrator);
				policy.PreviousArchiveTimestampPolicy.AttributeGeneration = new AttributeGenerationSpec();
				policy.PreviousArchiveTimestampPolicy.AttributeValidation = new AttributeValidationSpec();
			}
		}

		/// <summary>
		/// Especificação da geração de atributos CAdES.
		/// </summary>
		public class AttributeGenerationSpec
		{
			/// <summary>
			/// Inicializa uma nova instância, incluindo por padrão o atributo SigningCertificateAttribute, o
			/// atributo SigningTime e somente o certificado do assinante no SignedData.
			/// </summary>
			public AttributeGenerationSpec()
			{
				// Other flags start false and requirement levels at their enum default.
				// Initializers in the factories therefore name only what differs from these three
				// non-default starting points.
				IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly;
				IncludeSigningCertificateAttribute = true;
				IncludeSigningTime = true;
			}
			/// <summary>
			/// <para>Indica se o atributo SigningCertificateAttribute deve ser incluído na assinatura. Segundo a
			/// norma, pode ser um atributo obrigatório ou opcional, em função do formato do assinante e de seu
			/// certificado.
			/// </para>
			/// <para>As assinaturas CAdES criadas por esta biblioteca seguem a recomendação atual: o atributo só
			/// deve aparecer em assinaturas de simples de assinantes no formato IssuerSerial e RSA. O cálculo é
			/// feito automaticamente, com a configuração inicial forçando que seja incluído.
			/// </para>
			/// </summary>
			public bool IncludeSigningCertificateAttribute { get; set; }
			/// <summary>
			/// Indica se o atributo SigningCertificateAttribute deve conter a referência completa de caminho do
			/// certificado; se falso, usará somente a referência do certificado de assinatura (que é suficiente
			/// para relacioná-lo unicamente, mas não para validá-lo).
			/// </summary>
			public bool IncludeFullPathReferenceInSigningCertificateAttribute { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo SignaturePolicyIdentifier na assinatura.
			/// </para>
			/// <para>Do acordo com os padrões de assinatura vigentes na ICP-Brasil, o uso de políticas de assinatura é
			/// obrigatório em assinaturas com finalidade de validação institucional em processos eletrônicos. O
			/// uso de políticas de assinatura é recomendado em outros contextos, como no caso de assinatura de
			/// documentos eletrônicos e arquivamento.
			/// </para>
			/// </summary>
			public bool IncludeSignaturePolicyIdentifier { get; set; }
			/// <summary>
			/// <para>Self-declared semantic identifier indicating the type of content you want to include in the
			/// <see cref="SignaturePolicyIdentifier"/> attribute.
			/// </para>
			/// </summary>
			public SignaturePolicyQualifiers SignaturePolicyQualifiers { get; set; }
			/// <summary>
			/// <para>
			/// Indica se deve ser incluído o atributo SigningTime na assinatura.
			/// </para>
			/// </summary>
			public bool IncludeSigningTime { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo signature-time-stamp na assinatura, configurado como
			/// <see cref="GenerationRequirementLevels.DontInclude"/>, <see cref="GenerationRequirementLevels.May"/> 
			/// ou <see cref="GenerationRequirementLevels.Must"/>.
			/// </para>
			/// </summary>
			public GenerationRequirementLevels SignatureTimestamp { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo time-stamped-cert-crls-references na assinatura,
			/// envolvendo os atributos relativos à validação de referência dos certificados (atributo
			/// complete-certificate-references) e à validação de referência de revogação (atributo
			/// complete-revocation-references), configurado como <see cref="GenerationRequirementLevels.DontInclude"/>, 
			/// <see cref="GenerationRequirementLevels.May"/> ou <see cref="GenerationRequirementLevels.Must"/>.
			/// </para>
			/// </summary>
			public GenerationRequirementLevels CertCrlsReferencesTimestamp { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo archive-time-stamp (e potencialmente também o atributo
			/// archive-time-stamp-v3) na assinatura, podendo ser configurado como
			/// <see cref="GenerationRequirementLevels.DontInclude"/>, <see cref="GenerationRequirementLevels.May"/> 
			/// ou <see cref="GenerationRequirementLevels.Must"/>.
			/// </para>
			/// </summary>
			public GenerationRequirementLevels ArchiveTimestamp { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo complete-certificate-references na assinatura.
			/// </para>
			/// </summary>
			public bool IncludeCompleteCertificateReferences { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo complete-revocation-references na assinatura.
			/// </para>
			/// </summary>
			public bool IncludeCompleteRevocationReferences { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo time-stamped-cert-crls-references na assinatura, configurado
			/// como <see cref="GenerationRequirementLevels.DontInclude"/>, <see cref="GenerationRequirementLevels.May"/> 
			/// ou <see cref="GenerationRequirementLevels.Must"/>.
			/// </para>
			/// </summary>
			public GenerationRequirementLevels CadesCTimeStamp { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo certificate-values.
			/// </para>
			/// </summary>
			public bool IncludeCertificateValues { get; set; }
			/// <summary>
			/// <para>Indica se deve ser incluído o atributo revocation-values.
			/// </para>
			/// </summary>
			public bool IncludeRevocationValues { get; set; }
			/// <summary>
			/// <para>Indica que certificados devem ser gerados dentro do objeto SignedData da assinatura. Use
			/// <see cref="InclusionLevel.WholeChain"/> para incluir todos os certificados da cadeia ou 
			/// <see cref="InclusionLevel.SigningCertificateOnly"/> para incluir apenas o signing certificate. 
			/// </para>
			/// </summary>
			public InclusionLevel IncludeCertificatesInSignedData { get; set; }
			/// <summary>
			/// <para>Indica que CRLs devem ser gerados dentro do objeto SignedData da assinatura. Use <c>true</c> para
			/// incluir todos os CRLs da cadeia de certificados da assinatura, suficientes para prover a validação
			/// de referência de revogação (embora essa informação já esteja indicada na referência de revogação
			/// gerada pelo atributo complete-revocations-references).
			/// </para>
			/// </summary>
			public bool IncludeCrlsInSignedData { get; set; }
		}

		/// <summary>
		/// Especificação da validação de atributos CAdES.
		/// </summary>
		public class AttributeValidationSpec
		{
			/// <summary>
			/// <para>Inicializa uma nova instância, exigindo o atributo SigningCertificateAttribute na assinatura.
			/// </para>
			/// </summary>
			public AttributeValidationSpec()
			{
				// No factory in this class overrides this value, so every validation spec here
				// requires the signing certificate attribute. Other levels start at the
				// ValidationRequirementLevels default.
				this.SigningCertificateAttribute = ValidationRequirementLevels.Must;
			}
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo SigningCertificateAttribute na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels SigningCertificateAttribute { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo SignaturePolicyIdentifier na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels SignaturePolicyIdentifier { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo SigningTime na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels SigningTime { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo signature-time-stamp na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels SignatureTimestamp { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência dos atributos complete-certificate-references e
			/// time-stamped-cert-crls-references na assinatura (após a aplicação de regras de
			/// prevalência).
			/// </para>
			/// </summary>
			public ValidationRequirementLevels CompleteCertificateReferences { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência dos atributos complete-revocation-references e
			/// time-stamped-cert-crls-references na assinatura (após a aplicação de regras de
			/// prevalência).
			/// </para>
			/// </summary>
			public ValidationRequirementLevels CompleteRevocationReferences { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo time-stamped-cert-crls-references na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels CadesCTimeStamp { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo time-stamped-cert-crls-references na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels CertCrlsReferencesTimestamp { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo certificate-values na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels CertificateValues { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo revocation-values na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels RevocationValues { get; set; }
			/// <summary>
			/// <para>Especifica o nível de ocorrência do atributo archive-time-stamp na assinatura.
			/// </para>
			/// </summary>
			public ValidationRequirementLevels ArchiveTimestamp { get; set; }
		}

		/// <summary>
		/// Compendium of CAdES policies compliant with PKI Brazil
		/// </summary>
		public static class PkiBrazil
		{
			/// <summary>
			/// Builds the basic-profile base with no arbitrator, empty algorithm lists and no
			/// nested policies; each version method adds its own algorithms, identity, roots and
			/// period. Validation forbids signature, CAdES-C and archive timestamps but tolerates
			/// references and values. SigningTime generation follows the argument, while validation
			/// treats it as optional either way.
			/// </summary>
			static CadesPolicySpec getAdrBasicaCommon(bool includeSigningTime)
			{
				// Built with new rather than getCommon, so none of the safe algorithms are added.
				// Each version method's Add calls are the only accepted algorithms.
				return new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = true,
						SignaturePolicyQualifiers = SignaturePolicyQualifiers.Uri,
						IncludeSigningTime = includeSigningTime,
						SignatureTimestamp = GenerationRequirementLevels.DontInclude,
						IncludeCompleteCertificateReferences = false,
						IncludeCompleteRevocationReferences = false,
						CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
						IncludeCertificateValues = false,
						IncludeRevocationValues = false,
						IncludeCertificatesInSignedData = InclusionLevel.WholeChain, // should
						IncludeCrlsInSignedData = true, // should
						ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
						SigningTime = ValidationRequirementLevels.May,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.May,
						CompleteRevocationReferences = ValidationRequirementLevels.May,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
			}
			
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2012-02-29, currently expired. 
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrBasicaV10(bool includeSigningTime)
			{
				// Starting from empty lists, GetAdrBasicaV10 accepts only SHA1 and SHA1WithRSA.
				// Its policy digest is also labelled SHA1.
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV10;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_1.der");
				// PkiUtil.DecodeHexString turns the hex text into the digest bytes, which are
				// stored together with the algorithm named beside them.
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("43A8F46F29182522F94E085BFEE56549"));
				// Propagation is requested, but the basic base creates no nested policies, so only
				// the main policy receives these two roots.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV0(), CoreCertificateStore.GetIcpBrasilRootV1() }), true);
				// The window is built by InternalUtil from calendar-day values. Per their property
				// comments, SigningPeriodStart and SigningPeriodEnd bound when a signature under
				// this policy may be generated.
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2008, 10, 31);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2013-09-30, currently revoked and should not be used in new signatures
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrBasicaV11(bool includeSigningTime)
			{
				// Lists SHA256 before SHA1 in both lists and sets ForceSigningCertificateV1. Per
				// that property's comment, the signing certificate attribute is then produced with
				// SHA-1 even though SHA256 is listed first.
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV11;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_2.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("8E4DB8890B9E046A75F64CF7411E8F03"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV1(), CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2013-09-30, currently revoked and should not be used in new signatures
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrBasicaV20(bool includeSigningTime)
			{
				// Drops SHA1 from both lists but keeps ForceSigningCertificateV1 set, and labels
				// the policy digest SHA256.
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV20;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_3.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("2EF9021BF224A9F4ACA84A230AB86BA6CD7E3A7B211DD9484421D97CBC8BA08C"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2016-05-02, currently revoked and should not be used in new signatures
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrBasicaV21()
			{
				// The parameterless overload passes false and so omits SigningTime.
				// GetAdrBasicaV22 and later default their parameter to true instead.
				return GetAdrBasicaV21(false);
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2016-05-02, currently revoked and should not be used in new signatures
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrBasicaV21(bool includeSigningTime)
			{
				// Accepts only SHA256 and SHA256WithRSA. Unlike GetAdrBasicaV11 and
				// GetAdrBasicaV20, it leaves ForceSigningCertificateV1 false.
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV21;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RB_v2_4.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("B36D21F8E94388E118B0240EC0B4FFD96D09EAE445364A8A97AB7076CBDAD998"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 3, 6);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2022-05-12.
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrBasicaV22(bool includeSigningTime = true)
			{
				// From this version on, SHA512 and SHA512WithRSA are also accepted.
				// includeSigningTime defaults to true.
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV22;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RB_v2_6.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("025CC87902C21765969EEC2010C995523E11DCC91670EEE378F5B4737BF7274C"));
				// Two roots, from GetIcpBrasilRootV2 and GetIcpBrasilRootV5, make up the trust set
				// for this version and GetAdrBasicaV23.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2016, 4, 27);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2029, 3, 2);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2022-09-13.
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrBasicaV23(bool includeSigningTime = true)
			{
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV23;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RB_v2_7.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("B1C1AE7214BB18BA31D3D8C2D174DCE12849A6FC433C16BD2667CDEBB0DED37D"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				// From this version on, the bounds are parsed from UTC strings instead of built
				// from calendar days. They carry second precision and a zero offset.
				policy.SigningPeriodStart = DateTimeOffset.Parse("2022-09-13T17:54:17Z"); // 13/09/2022 14:54:17-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2029-03-02T21:59:59Z"); // 02/03/2029 18:59:59-3h
				return policy;
			}
			/// <summary>
			/// Initial CAdES-BASIC Profile, dated 2024-04-29.
			/// </summary>
			/// <param name="includeSigningTime">if set to <c>true</c> include signing time.</param>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrBasicaV24(bool includeSigningTime = true)
			{
				var policy = getAdrBasicaCommon(includeSigningTime);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrBasicaV24;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RB_v2_8.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("0F639BA57302CFCF9583F53DCA3CB9E2E11D5D64AC0C4EBC29BD39F7B1A15F0F"));
				// Trusts the roots from GetIcpBrasilRootV5 and GetIcpBrasilRootV12, dropping the
				// V2 root used by the previous two versions.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV5(), CoreCertificateStore.GetIcpBrasilRootV12() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2024-04-29T14:53:51Z"); // 29/04/2024 11:53:51-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2032-05-16T22:59:59Z"); // 16/05/2032 19:59:59-3h
				return policy;
			}

			/// <summary>
			/// Builds the timestamped base: the signature timestamp must be generated and
			/// validated, while references, values, CAdES-C and archive stamps are not generated.
			/// IncludeSigningTime is not assigned, so it stays true from the constructor. Unlike
			/// the basic base, this one creates a SignatureTimestampPolicy before returning, so
			/// each version's propagating AddTrustArbitrator call reaches it.
			/// </summary>
			private static CadesPolicySpec getAdrTempoCommon()
			{
				var policy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = true,
						SignaturePolicyQualifiers = SignaturePolicyQualifiers.Uri,
						SignatureTimestamp = GenerationRequirementLevels.Must,
						IncludeCompleteCertificateReferences = false,
						IncludeCompleteRevocationReferences = false,
						CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
						IncludeCertificateValues = false,
						IncludeRevocationValues = false,
						IncludeCertificatesInSignedData = InclusionLevel.WholeChain, // should
						IncludeCrlsInSignedData = true, // should
						ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
						CertCrlsReferencesTimestamp = GenerationRequirementLevels.DontInclude,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
						SigningTime = ValidationRequirementLevels.May,
						SignatureTimestamp = ValidationRequirementLevels.Must,
						CompleteCertificateReferences = ValidationRequirementLevels.May,
						CompleteRevocationReferences = ValidationRequirementLevels.May,
						CadesCTimeStamp = ValidationRequirementLevels.May,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
					},
				};
				// The timestamp policy forbids a policy identifier, a signing time and nested
				// timestamps in the timestamp token, while tolerating references and values. Its
				// generation spec is the constructor default.
				policy.SignatureTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec(),
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.May,
						CompleteRevocationReferences = ValidationRequirementLevels.May,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				// The token may use SHA1 or SHA256. GetAdrTempoV22 and later replace these lists
				// wholesale, while the earlier versions keep them.
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2012-02-29, currently expired. Please use latest version.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrTempoV10()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV10;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_1.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("BC99BCD7B8FF5956B79FB912E336D78A"));
				// Propagation reaches the SignatureTimestampPolicy created by getAdrTempoCommon,
				// so the timestamp policy gets the same roots as the signature.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV0(), CoreCertificateStore.GetIcpBrasilRootV1() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2008, 10, 31);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				// Copied after both bounds are set. DateTimeOffset is a value type, so a later
				// change to the main policy's bounds does not reach the timestamp policy.
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrTempoV11()
			{
				// Same algorithm mix and ForceSigningCertificateV1 as GetAdrBasicaV11, applied to
				// the main policy only. The timestamp token keeps the SHA1 and SHA256 lists from
				// the base.
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV11;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_2.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("72167C3C3B7E5FD0E4555334671013E5"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV1(), CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrTempoV20()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV20;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_3.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("E1E66FDA56B873CFB7F351DDF0456618B7CBD61AA893358743077A45EAB04D25"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2016-05-02, currently expired; Please use latest version.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrTempoV21()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV21;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RT_v2_4.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("8CA8105DEB1E00DADB52B8F676BBC75621768F125E8A62C7992F303A497A6356"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 3, 6);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2022-05-12.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrTempoV22()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV22;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RT_v2_6.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("C195005C260DB29416B7BACC325032A990AA482356AF5275CE785E43E1606D26"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2016, 4, 27);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2029, 3, 2);
				// Assigning new lists replaces the SHA1 and SHA256 entries from getAdrTempoCommon
				// rather than adding to them. SHA1 is therefore no longer accepted for the
				// timestamp token.
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2022-09-13.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrTempoV23()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV23;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RT_v2_7.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("18EEC81EE1677F3ECEED1F5EA4432EA15F0BB6FD8640C3C85F7D4A29E231E48A"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2022-09-13T17:54:17Z"); // 13/09/2022 14:54:17-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2029-03-02T21:59:59Z"); // 02/03/2029 18:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-T Profile, dated 2024-04-29.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrTempoV24()
			{
				var policy = getAdrTempoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA512);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA512WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrTempoV24;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RT_v2_8.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("9B6976BE453B936E8C10E2A45A5EDB84C2CF822F123224B0BB089F4EA64F868B"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV5(), CoreCertificateStore.GetIcpBrasilRootV12() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2024-04-29T14:53:51Z"); // 29/04/2024 11:53:51-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2032-05-16T22:59:59Z"); // 16/05/2032 19:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}

			/// <summary>
			/// Builds the validation base: it generates the signature timestamp, both references
			/// and a CAdES-C timestamp, but no values, which CheckIntegrity accepts. Nested
			/// signature-timestamp and CAdES-C policies are created here, so the versions'
			/// propagating calls reach both. The archive policies stay null.
			/// </summary>
			private static CadesPolicySpec getAdrValidacaoCommon()
			{
				var policy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = true,
						SignaturePolicyQualifiers = SignaturePolicyQualifiers.Uri,
						SignatureTimestamp = GenerationRequirementLevels.Must,
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						CadesCTimeStamp = GenerationRequirementLevels.Must,
						IncludeCertificateValues = false,
						IncludeRevocationValues = false,
						IncludeCertificatesInSignedData = InclusionLevel.WholeChain, // should
						IncludeCrlsInSignedData = true, // should
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
						SigningTime = ValidationRequirementLevels.May,
						SignatureTimestamp = ValidationRequirementLevels.Must,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.Must,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
					},
				};
				// The signature timestamp must generate and carry both complete references. Nested
				// timestamps, signing time and a policy identifier are forbidden in it.
				policy.SignatureTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				// The CAdES-C timestamp policy has the same shape as the signature timestamp
				// policy, with references required and values optional.
				policy.CadesCTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};

				// Both nested policies accept SHA1 and SHA256 for their tokens until a version
				// replaces the lists.
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);

				policy.CadesCTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.CadesCTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.CadesCTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.CadesCTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2012-02-29, currently expired. Use latest instead.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrValidacaoV10()
			{
				// In this version and the next two, the nested policies keep their default
				// SigningPeriodStart and SigningPeriodEnd. Only GetAdrValidacaoV21 and later copy
				// the window down.
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV10;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RV_v2_1.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("96E25C688F9D1E8D8EC41A0928D6167F"));
				// Propagation gives the two roots to the signature-timestamp and CAdES-C policies
				// created by the base as well.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV0(), CoreCertificateStore.GetIcpBrasilRootV1() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2008, 10, 31);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrValidacaoV11()
			{
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV11;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RV_v2_2.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("AFDB5615ED92DBE891E67A5DE530F219"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV1(), CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrValidacaoV20()
			{
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV20;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RV_v2_3.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("1FC1AB8FB0C347EE6251C49DFF2DDC0F031799695819B398F6D535C971EDEC09"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2016-05-02, currently expired. Use latest.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrValidacaoV21()
			{
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV21;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RV_v2_4.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("167C5ECC903B23EA8118FD9649C186F5EE2578C40D3F3B3DE96C9A9372F36D73"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 3, 6);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				// The window is copied to both nested policies that the base created, since it
				// holds no archive policies.
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2022-05-12.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrValidacaoV22()
			{
				var policy = getAdrValidacaoCommon();
				// Replaces the constructor's empty list. Because the base left it empty, the
				// result is the same as adding both entries.
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV22;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RV_v2_6.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("959F7B4ACBB821A146F9F91FDC0FA9E06689A74781069B810BDF81A6AA2229F1"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2016, 4, 27);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2029, 3, 2);
				// Replaces the SHA1-and-SHA256 lists from the base for both nested policies, so
				// neither token may use SHA1.
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2022-09-13.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrValidacaoV23()
			{
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV23;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RV_v2_7.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("59368B21C2B0B43437ED02E363A78FD29F1E8C78A053B34EDB15698A1B4A153B"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2022-09-13T17:54:17Z"); // 13/09/2022 14:54:17-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2029-03-02T21:59:59Z"); // 02/03/2029 18:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Validation, dated 2024-04-29
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrValidacaoV24()
			{
				var policy = getAdrValidacaoCommon();
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrValidacaoV24;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RV_v2_8.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("2B66462D05D2A3AAAE67199DD7AC6A2551563FDAF862202D7C384C5C517F4D77"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV5(), CoreCertificateStore.GetIcpBrasilRootV12() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2024-04-29T14:53:51Z"); // 29/04/2024 11:53:51-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2032-05-16T22:59:59Z"); // 16/05/2032 19:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}

			/// <summary>
			/// Builds the complete base: signature timestamp, references, CAdES-C timestamp and
			/// both values are all generated and required. IncludeCertificatesInSignedData and
			/// IncludeCrlsInSignedData are not assigned, giving the signing certificate only and no
			/// CRLs. IncludeSigningTime stays true, and the archive timestamp keeps its default
			/// level.
			/// </summary>
			private static CadesPolicySpec getAdrCompletaCommon()
			{
				var policy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = true,
						SignaturePolicyQualifiers = SignaturePolicyQualifiers.Uri,
						SignatureTimestamp = GenerationRequirementLevels.Must,
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						CadesCTimeStamp = GenerationRequirementLevels.Must,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
						SigningTime = ValidationRequirementLevels.May,
						SignatureTimestamp = ValidationRequirementLevels.Must,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.Must,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
					},
				};
				// Both nested policies generate and require references and values. They forbid
				// nested timestamps, signing time and a policy identifier in the token.
				policy.SignatureTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				policy.CadesCTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				// As in the other bases, the nested tokens accept SHA1 and SHA256 until a later
				// version replaces the lists.
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.CadesCTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.CadesCTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.CadesCTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.CadesCTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2012-02-29, currently expired. Please use latest version.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrCompletaV10()
			{
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV10;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_1.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("A0CC862EB584B77D7D9BCD3CCDD58E2B"));
				// Propagation reaches the signature-timestamp and CAdES-C policies from the base.
				// Both nested policies keep their default signing window in this version.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV0(), CoreCertificateStore.GetIcpBrasilRootV1() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2008, 10, 31);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrCompletaV11()
			{
				// Mirrors GetAdrValidacaoV11: SHA256 and SHA1 are accepted and
				// ForceSigningCertificateV1 is set.
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV11;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_2.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA1, PkiUtil.DecodeHexString("0658BD01E361D1ACB297A189E1E0624516B73333"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV1(), CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2014, 12, 31);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrCompletaV20()
			{
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.ForceSigningCertificateV1 = true;
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV20;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_3.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("31A0CCE10C78150DF8A078A7AAD0D7DB40B89E70B1391024DE481598D9A5F9DE"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2016-05-02, currently expired. Please use latest view
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrCompletaV21()
			{
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV21;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RC_v2_4.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("F6FFA21A2ED9DF415E0D45423A4B9567411A02BB68C8D9330D200D34EE83F64D"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 3, 6);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				// From this version on, the window is copied into the two nested policies the base
				// created.
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2022-05-12.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrCompletaV22()
			{
				var policy = getAdrCompletaCommon();
				// New lists replace the constructor's empty ones. The nested policies' lists are
				// replaced a few lines below as well.
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV22;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RC_v2_6.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("583B4BDFBE86DE79D3ABFDAE18482758B5B0C72B851B454EEDB6D69C258E508C"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2016, 4, 27);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2029, 3, 2);
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2022-09-13.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrCompletaV23()
			{
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV23;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RC_v2_7.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("2B766229D999F9A4D8B20C3A2D598FCCA3040BD3A188C8E5C69C9A284B149FC4"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2022-09-13T17:54:17Z"); // 13/09/2022 14:54:17-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2029-03-02T21:59:59Z"); // 02/03/2029 18:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-X Long Profile, dated 2024-04-29.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			public static CadesPolicySpec GetAdrCompletaV24()
			{
				var policy = getAdrCompletaCommon();
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrCompletaV24;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RC_v2_8.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("BD9053513F6B87ECBACBFAC08D0F24F0661A56EBBF46C9979BFB944E10C0B092"));
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV5(), CoreCertificateStore.GetIcpBrasilRootV12() }), true);
				policy.SigningPeriodStart = DateTimeOffset.Parse("2024-04-29T14:53:51Z"); // 29/04/2024 11:53:51-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2032-05-16T22:59:59Z"); // 16/05/2032 19:59:59-3h
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CadesCTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CadesCTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CadesCTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CadesCTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}

			/// <summary>
			/// Builds the archive base. It creates the current and previous archive policies but no
			/// signature-timestamp or CAdES-C policy. The archive timestamp, references and values
			/// are required, and a CAdES-C timestamp is forbidden. SignatureTimestamp is left
			/// unassigned in both specs, so each version decides whether to switch it on.
			/// </summary>
			private static CadesPolicySpec getAdrArquivamentoCommon()
			{
				var policy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = true,
						SignaturePolicyQualifiers = SignaturePolicyQualifiers.Uri,
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
						IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly,
						ArchiveTimestamp = GenerationRequirementLevels.Must,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.Must,
						SigningTime = ValidationRequirementLevels.May,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.Must,
					},
				};
				// Validation of the current archive timestamp requires references but only
				// tolerates values. The previous archive timestamp below requires both.
				policy.CurrentArchiveTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				policy.PreviousArchiveTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				// Both archive token policies accept only SHA256 and SHA256WithRSA until a version
				// replaces their lists.
				policy.CurrentArchiveTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.CurrentArchiveTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.PreviousArchiveTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.PreviousArchiveTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Storage, dated 2013-09-30, currently revoked; should not be used in new signatures.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently revoked and should not be used in new signatures")]
			public static CadesPolicySpec GetAdrArquivamentoV20()
			{
				var policy = getAdrArquivamentoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				// Propagates to the two archive policies made by getAdrArquivamentoCommon.
				// SignatureTimestampPolicy is still null at this point, so it is skipped, and it
				// receives the root directly later in this method.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV20;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RA_v2_3.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("15EE7ABF74AD52DFA90DC15E1DA6A4A0E53C46AA6F3C86BAD43054CA8775C354"));
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2011, 12, 26);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				// Only GetAdrArquivamentoV20 and GetAdrArquivamentoV21 switch the signature
				// timestamp on, in both generation and validation. Later versions leave it as the
				// base sets it.
				policy.AttributeGeneration.SignatureTimestamp = GenerationRequirementLevels.Must;
				policy.AttributeValidation.SignatureTimestamp = ValidationRequirementLevels.Must;
				// Built after the propagating call above, so it starts with an empty chain and
				// empty algorithm lists, which the lines below fill in.
				policy.SignatureTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				// Added without propagation, since this policy has no nested policies. The main
				// policy already holds the same root from the earlier call.
				policy.SignatureTimestampPolicy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), false);
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Storage, dated 2016-05-02, currently expired. Use latest.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrArquivamentoV21()
			{
				var policy = getAdrArquivamentoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV21;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RA_v2_4.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("5417684B3B774E823E069372CB4E4A406B04FC0E5205AD37C42F49213FA56CE6"));
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 3, 6);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.AttributeGeneration.SignatureTimestamp = GenerationRequirementLevels.Must;
				policy.AttributeValidation.SignatureTimestamp = ValidationRequirementLevels.Must;
				policy.SignatureTimestampPolicy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeCompleteCertificateReferences = true,
						IncludeCompleteRevocationReferences = true,
						IncludeCertificateValues = true,
						IncludeRevocationValues = true,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.MustNot,
						SignatureTimestamp = ValidationRequirementLevels.MustNot,
						CompleteCertificateReferences = ValidationRequirementLevels.Must,
						CompleteRevocationReferences = ValidationRequirementLevels.Must,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.Must,
						RevocationValues = ValidationRequirementLevels.Must,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
				};
				policy.SignatureTimestampPolicy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureTimestampPolicy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				// Same direct attachment as in GetAdrArquivamentoV20, for the same reason: this
				// policy did not exist when the propagating call ran.
				policy.SignatureTimestampPolicy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), false);
				policy.SignatureTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.SignatureTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// Initial CAdES-A Profile Storage, dated 2022-05-12. Use latest.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Brazil</returns>
			[Obsolete("This policy is currently expired. Please use latest policy version")]
			public static CadesPolicySpec GetAdrArquivamentoV22()
			{
				// Has no SignatureTimestampPolicy, and per that property's comment a null
				// timestamp policy means the signature's own rules apply. The archive token
				// policies keep the SHA256-only lists from the base.
				var policy = getAdrArquivamentoCommon();
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2() }), true);
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV22;
				policy.PolicyUri = new Uri("http://politicas.icpbrasil.gov.br/PA_AD_RA_v2_5.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("A7BBD82D4F9C1FBFBA4BC93AA9209921CAFBF863C97BB1A237777AA113FDB0C3"));
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2012, 9, 21);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2023, 6, 21);
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				return policy;
			}
			/// <summary>
			/// The arbitrator is added before the lists are replaced. The order does not matter
			/// here, because AddTrustArbitrator changes only the chains of the main policy and the
			/// two archive policies, never the algorithm lists.
			/// </summary>
			public static CadesPolicySpec GetAdrArquivamentoV23()
			{
				var policy = getAdrArquivamentoCommon();
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV23;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RA_v2_7.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("A584E71DC5155A0F799CFAE743F6A7FDB0130DB843E3DB62C80F3C93BC33975B"));
				policy.SigningPeriodStart = InternalUtil.GetBrasilia0H(2016, 4, 27);
				policy.SigningPeriodEnd = InternalUtil.GetBrasilia24H(2029, 3, 2);
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				// Replaces the base's SHA256-only lists so the previous archive token may also use
				// SHA512.
				policy.PreviousArchiveTimestampPolicy.DigestAlgorithms =  new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.PreviousArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CurrentArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				return policy;
			}
			public static CadesPolicySpec GetAdrArquivamentoV24()
			{
				var policy = getAdrArquivamentoCommon();
				// Trusts the same two roots as GetAdrArquivamentoV23, but uses the parsed UTC
				// window below instead of calendar-day bounds.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV2(), CoreCertificateStore.GetIcpBrasilRootV5() }), true);
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV24;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RA_v2_6.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("BE270F1554068BFAD2ACE42F696B8B3CE205581BA7C60A81D5C7E6414A5841E0"));
				policy.SigningPeriodStart = DateTimeOffset.Parse("2022-09-13T17:54:17Z"); // 13/09/2022 14:54:17-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2029-03-02T21:59:59Z"); // 02/03/2029 18:59:59-3h
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.PreviousArchiveTimestampPolicy.DigestAlgorithms =  new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.PreviousArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CurrentArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				return policy;
			}
			public static CadesPolicySpec GetAdrArquivamentoV25()
			{
				var policy = getAdrArquivamentoCommon();
				// Moves the trust set to the roots from GetIcpBrasilRootV5 and
				// GetIcpBrasilRootV12, like the other version-four factories.
				policy.AddTrustArbitrator(new TrustedRoots(new PKCertificate[] { CoreCertificateStore.GetIcpBrasilRootV5(), CoreCertificateStore.GetIcpBrasilRootV12() }), true);
				policy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.PolicyOid = Oids.IcpBrasil.CadesAdrArquivamentoV25;
				policy.PolicyUri = new Uri("https://politicas.icpbrasil.gov.br/PA_AD_RA_v2_8.der");
				policy.PolicyDigest = new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, PkiUtil.DecodeHexString("8B9275693C698163869A76C94C31D57609AD4A8F943B4B1D7F660303888EF679"));
				policy.SigningPeriodStart = DateTimeOffset.Parse("2024-04-29T14:53:51Z"); // 29/04/2024 11:53:51-3h
				policy.SigningPeriodEnd = DateTimeOffset.Parse("2032-05-16T22:59:59Z"); // 16/05/2032 19:59:59-3h
				policy.PreviousArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.PreviousArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.PreviousArchiveTimestampPolicy.DigestAlgorithms =  new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.PreviousArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				policy.CurrentArchiveTimestampPolicy.SigningPeriodStart = policy.SigningPeriodStart;
				policy.CurrentArchiveTimestampPolicy.SigningPeriodEnd = policy.SigningPeriodEnd;
				policy.CurrentArchiveTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm> { DigestAlgorithm.SHA256, DigestAlgorithm.SHA512 };
				policy.CurrentArchiveTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm> { SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.SHA512WithRSA };
				return policy;
			}
		}

		/// <summary>
		/// Compendium of CAdES policies compliant with PKI Italy
		/// </summary>
		public static class PkiItaly
		{
			/// <summary>
			/// Get CAdES-BES policies that are compliant with PKI Italy.
			/// </summary>
			/// <returns>CAdES policy compliant with PKI Italy</returns>
			public static CadesPolicySpec GetCadesBes()
			{
				// Built directly rather than through getCommon, so algorithms and arbitrators are
				// added after the initializer. The signing time is generated, no policy identifier
				// is included, and only the signing certificate is embedded, without CRLs.
				// Validation forbids a policy identifier, CAdES-C and archive stamps, and allows a
				// signature timestamp.
				var policy = new CadesPolicySpec
				{
					AttributeGeneration = new AttributeGenerationSpec
					{
						IncludeFullPathReferenceInSigningCertificateAttribute = false,
						IncludeSignaturePolicyIdentifier = false,
						IncludeSigningTime = true,
						SignatureTimestamp = GenerationRequirementLevels.DontInclude,
						IncludeCompleteCertificateReferences = false,
						IncludeCompleteRevocationReferences = false,
						CadesCTimeStamp = GenerationRequirementLevels.DontInclude,
						IncludeCertificateValues = false,
						IncludeRevocationValues = false,
						IncludeCertificatesInSignedData = InclusionLevel.SigningCertificateOnly, // should
						IncludeCrlsInSignedData = false, // should
						ArchiveTimestamp = GenerationRequirementLevels.DontInclude,
					},
					AttributeValidation = new AttributeValidationSpec
					{
						SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
						SigningTime = ValidationRequirementLevels.May,
						SignatureTimestamp = ValidationRequirementLevels.May,
						CompleteCertificateReferences = ValidationRequirementLevels.May,
						CompleteRevocationReferences = ValidationRequirementLevels.May,
						CadesCTimeStamp = ValidationRequirementLevels.MustNot,
						CertificateValues = ValidationRequirementLevels.May,
						RevocationValues = ValidationRequirementLevels.May,
						ArchiveTimestamp = ValidationRequirementLevels.MustNot,
					},
					SignatureTimestampPolicy = new CadesPolicySpec
					{
						AttributeGeneration = new AttributeGenerationSpec(),
						AttributeValidation = new AttributeValidationSpec
						{
							SignaturePolicyIdentifier = ValidationRequirementLevels.MustNot,
							SigningTime = ValidationRequirementLevels.MustNot,
							SignatureTimestamp = ValidationRequirementLevels.MustNot,
							CompleteCertificateReferences = ValidationRequirementLevels.May,
							CompleteRevocationReferences = ValidationRequirementLevels.May,
							CadesCTimeStamp = ValidationRequirementLevels.MustNot,
							CertificateValues = ValidationRequirementLevels.May,
							RevocationValues = ValidationRequirementLevels.May,
							ArchiveTimestamp = ValidationRequirementLevels.MustNot,
						},
					},
				};
				// Each call adds to one policy only, because neither overload propagates when
				// given just the arbitrator. The signature timestamp policy therefore needs its
				// own call, and the other nested policies stay null.
				policy.AddTrustArbitrator(TrustArbitrators.PkiItaly);
				policy.SignatureTimestampPolicy.AddTrustArbitrator(TrustArbitrators.PkiItaly);
				// Same order as getCommon: the preferred SHA256 entries first, then the safe sets.
				policy.DigestAlgorithms.Add(DigestAlgorithm.SHA256);
				policy.SignatureAlgorithms.Add(SignatureAlgorithm.SHA256WithRSA);
				policy.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms());
				policy.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms());
				// The List copy constructor gives the timestamp policy its own lists with the same
				// entries in the same order. Later edits to either policy's lists do not affect
				// the other.
				policy.SignatureTimestampPolicy.DigestAlgorithms = new List<DigestAlgorithm>(policy.DigestAlgorithms);
				policy.SignatureTimestampPolicy.SignatureAlgorithms = new List<SignatureAlgorithm>(policy.SignatureAlgorithms);
				return policy;
			}

			/// <summary>
			/// Reuses the whole BES configuration and changes only the signature timestamp to Must
			/// on both sides. The existing SignatureTimestampPolicy, with its arbitrator and copied
			/// lists, governs that timestamp.
			/// </summary>
			public static CadesPolicySpec GetCadesT()
			{
				var policy = GetCadesBes();
				policy.AttributeGeneration.SignatureTimestamp = GenerationRequirementLevels.Must;
				policy.AttributeValidation.SignatureTimestamp = ValidationRequirementLevels.Must;
				return policy;
			}
		}

		/// <summary>
		/// Semantic qualifiers for ASN.1 tag <see cref="SignaturePolicyIdentifier"/>.
		/// </summary>
		[Flags]
		public enum SignaturePolicyQualifiers {
			/// <summary>
			/// HTTP, HTTPS or LDAP URI.
			/// </summary>
			Uri = 0x01,
			/// <summary>
			/// Anything.
			/// </summary>
			UserNotice = 0x02
		}
	}
}
