using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Melsano.Pki.Cades;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Specifications for creating or validating XmlDSig/XAdES signatures.
	/// </summary>
	public class XmlPolicySpec : ITrustArbitrator
	{
		public XmlPolicySpec()
		{
			// Validation trust is delegated to this linked arbitrator, which combines every
			// arbitrator added later. With none added it holds no trust sources until
			// AddTrustArbitrator is called.
			this._trustArbitrator = new LinkedTrustArbitrator();

			this.Generation = new GenerationSpec();
			this.Validation = new ValidationSpec();
			this.DigestAlgorithms = new List<DigestAlgorithm>();
			this.SignatureAlgorithms = new List<SignatureAlgorithm>();
			this.ValidationLevels = new FailureLevelDictionary();
			// These three types start at Ignore. Every other type keeps the level
			// FailureLevelDictionary returns for a key that was never set, which SetFailureLevel
			// documents as Fatal.
			this.ValidationLevels[ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod] = ValidationFailureLevels.Ignore;
			this.ValidationLevels[ValidationItemTypes.UnknownSignedAttributesPresent] = ValidationFailureLevels.Ignore;
			this.ValidationLevels[ValidationItemTypes.UnknownUnsignedAttributesPresent] = ValidationFailureLevels.Ignore;
		}

		/// <summary>
		/// Options for the generation of signatures.
		/// </summary>
		public GenerationSpec Generation { get; set; }

		/// <summary>
		/// Options for the validation of signatures.
		/// </summary>
		public ValidationSpec Validation { get; set; }

		/// <summary>
		/// Policy for the timestamp of the signature value.
		/// </summary>
		public CadesPolicySpec SignatureTimestampPolicy { get; set; }

		/// <summary>
		/// Policy for the timestamp of the signature and references.
		/// </summary>
		public CadesPolicySpec SigAndRefsTimestampPolicy { get; set; }

		/// <summary>
		/// Policy for the archive timestamp(s).
		/// </summary>
		public CadesPolicySpec ArchiveTimestampPolicy { get; set; }

		/// <summary>
		/// Digest algorithms allowed in the signature.
		/// </summary>
		/// <remarks>
		/// For any signature or timestamp on the signature to be considered valid, all the algorithms found in the signature must be on this list.
		/// </remarks>
		public List<DigestAlgorithm> DigestAlgorithms { get; set; }

		/// <summary>
		/// Signature algorithms allowed in the signature.
		/// </summary>
		/// <remarks>
		/// For any signature or timestamp on the signature to be considered valid, all the algorithms found in the signature must be on this list.
		/// </remarks>
		public List<SignatureAlgorithm> SignatureAlgorithms { get; set; }

		/// <summary>
		/// The validation failure level for each type of error.
		/// </summary>
		internal FailureLevelDictionary ValidationLevels { get; set; }

		/// <summary>
		/// Signature policy identifier to be used if the XadesSignedDataProperty.IncludeSignaturePolicyIdentifierProperty is set to true.
		/// </summary>
		public XmlPolicyIdentifier PolicyId { get; set; }
		private LinkedTrustArbitrator _trustArbitrator;
		private DateTimeOffset? _signingPeriodStart;

		/// <summary>
		/// The start of the policy cetification period.
		/// </summary>
		public DateTimeOffset? SigningPeriodStart
		{
			get { return _signingPeriodStart; }
			set { _signingPeriodStart = value; }
		}

		private DateTimeOffset? _signingPeriodEnd;

		/// <summary>
		/// The end of the policy cetification period.
		/// </summary>
		public DateTimeOffset? SigningPeriodEnd
		{
			get { return _signingPeriodEnd; }
			set { _signingPeriodEnd = value; }
		}


		/// <summary>
		/// Sets the failure level for a specific failure type.
		/// </summary>
		/// <param name="failureType">The type of the failure</param>
		/// <param name="level">The level to associate with that type of failure. The default value for each type is always ValidationFailureLevels.Fatal, but some failure types allow setting to ValidationFailureLevels.Ignore.</param>
		public void SetFailureLevel(ValidationItemTypes failureType, ValidationFailureLevels level)
		{
			this.ValidationLevels[failureType] = level;
		}

		/// <summary>
		/// Gets the failure level for a specific failure type.
		/// </summary>
		/// <param name="failureType">The type of the failure</param>
		/// <returns>The level associated with that type of failure.</returns>
		public ValidationFailureLevels GetFailureLevel(ValidationItemTypes failureType)
		{
			return this.ValidationLevels[failureType];
		}

		/// <summary>
		/// Removes all trust arbitrators.
		/// </summary>
		/// <param name="propagateToTimestampPolicies">Indicates whether to propagate the operation to the timestamp policies.</param>
		public void ClearTrustArbitrators(bool propagateToTimestampPolicies = false)
		{
			this._trustArbitrator.Clear();

			if (propagateToTimestampPolicies)
			{
				// A timestamp policy left null is skipped, so clearing with propagation never
				// creates missing timestamp policies.
				if (this.SignatureTimestampPolicy != null)
					this.SignatureTimestampPolicy.ClearTrustArbitrator();
				if (this.SigAndRefsTimestampPolicy != null)
					this.SigAndRefsTimestampPolicy.ClearTrustArbitrator();
				if (this.ArchiveTimestampPolicy != null)
					this.ArchiveTimestampPolicy.ClearTrustArbitrator();
			}
		}

		/// <summary>
		/// Adds a trust arbitrator to the list.
		/// </summary>
		/// <param name="arbitrator">The trust arbitrator to add.</param>
		/// <param name="propagateToTimestampPolicies">Indicates whether to propagate the operation to the timestamp policies.</param>
		public void AddTrustArbitrator(ITrustArbitrator arbitrator, bool propagateToTimestampPolicies = false)
		{
			// Propagation only reaches timestamp policies that are already assigned. A timestamp
			// policy assigned after this call does not receive the arbitrator.
			this._trustArbitrator.Add(arbitrator);

			if (propagateToTimestampPolicies)
			{
				if (this.SignatureTimestampPolicy != null)
					this.SignatureTimestampPolicy.AddTrustArbitrator(arbitrator);
				if (this.SigAndRefsTimestampPolicy != null)
					this.SigAndRefsTimestampPolicy.AddTrustArbitrator(arbitrator);
				if (this.ArchiveTimestampPolicy != null)
					this.ArchiveTimestampPolicy.AddTrustArbitrator(arbitrator);
			}
		}

		/// <summary>
		/// Adds a set of trust arbitrators to the list.
		/// </summary>
		/// <param name="arbitrators">The trust arbitrators to add.</param>
		public void AddTrustArbitrator(params ITrustArbitrator[] arbitrators)
		{
			// Unlike the other overload, this one never reaches the timestamp policies.
			// Arbitrators added through it stay local to this policy. The cast selects the
			// collection overload of Add rather than the single-item one.
			this._trustArbitrator.Add(arbitrators);
		}

		/// <summary>
		/// Answers from the combined arbitrator list, so the result reflects every arbitrator added
		/// to this policy but none held only by the timestamp policies.
		/// </summary>
		public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
		{
			return this._trustArbitrator.IsRootTrusted(root, dateReference, out vr);
		}

		public ICertificateStore GetCertificateStore()
		{
			return this._trustArbitrator.GetCertificateStore();
		}

		/// <summary>
		/// Checks whether the generation options of the policy are consistent.
		/// </summary>
		public void CheckIntegrity()
		{
			// CertificateAuthoritiesOnly would leave the SigningCertificate property without the
			// signer's own certificate, so this level is rejected here. HasSignedProperties treats
			// it the same as None.
			if (this.Generation.IncludeSigningCertificateProperty == InclusionLevel.CertificateAuthoritiesOnly)
			{
				throw new Exception("The SigningCertificate property cannot be set to include only the certificate authorities.");
			}
			// The SignaturePolicyIdentifier property cannot be written without an identifier, so
			// the failure surfaces here instead of during signing.
			if (this.Generation.IncludeSignaturePolicyIdentifierProperty && this.PolicyId == null)
			{
				throw new Exception("The SignaturePolicyIdentifier property is to be included but no policy identifier was set.");
			}
			// Qualifying properties refer to the Signature element through its Id, so omitting the
			// ids is only consistent when no signed or unsigned property will be produced.
			if (HasQualifyingProperties() && this.Generation.OmitSignatureElementIds)
			{
				throw new Exception("The signature element ids cannot be omitted when the signature has qualifying properties.");
			}
		}

		internal bool HasQualifyingProperties()
		{
			return HasSignedProperties() || HasUnsignedProperties();
		}

		internal bool HasSignedProperties()
		{
			if (!this.Generation.IncludeSignaturePolicyIdentifierProperty)
			{
				// With no SignaturePolicyIdentifier and a SigningCertificate level of None or
				// CertificateAuthoritiesOnly, SigningTime is the only signed property left, so its
				// flag alone decides the result. Any other combination yields at least one signed
				// property.
				if (this.Generation.IncludeSigningCertificateProperty == InclusionLevel.None || this.Generation.IncludeSigningCertificateProperty == InclusionLevel.CertificateAuthoritiesOnly)
				{
					return this.Generation.IncludeSigningTimeProperty;
				}
			}
			return true;
		}

		internal bool HasUnsignedProperties()
		{
			// Each timestamp counts as present as soon as its level differs from the enum's
			// default value. Any unsigned value or reference flag also counts, so a single one of
			// these makes HasQualifyingProperties true.
			return this.Generation.SignatureTimestamp != default(GenerationRequirementLevels)
				|| this.Generation.SigAndRefsTimestamp != default(GenerationRequirementLevels)
				|| this.Generation.ArchiveTimestamp != default(GenerationRequirementLevels)
				|| this.Generation.IncludeCertificateValues
				|| this.Generation.IncludeRevocationValues
				|| this.Generation.IncludeCompleteCertificateReferences
				|| this.Generation.IncludeCompleteRevocationReferences;
		}

		#region Static constructors

		/// <summary>
		/// Gets a policy suitable for XAdES-BES signatures.
		/// </summary>
		/// <param name="arbitrator">Trust arbitrator to be used in validation.</param>
		/// <param name="includeSigningTime">Indicates whether the signing time should be included</param>
		/// <returns>An instance of XmlPolicySpec.</returns>
		public static XmlPolicySpec GetXadesBasic(ITrustArbitrator arbitrator, bool includeSigningTime = false)
		{
			var spec = new XmlPolicySpec();
			// The single-argument call matches the optional-flag overload, so the arbitrator is
			// added only to this policy. The timestamp policy receives it separately, a few lines
			// further down.
			spec.AddTrustArbitrator(arbitrator);

			spec.Generation.IncludeSigningCertificateProperty = InclusionLevel.SigningCertificateOnly;
			spec.Generation.IncludeSigningTimeProperty = includeSigningTime;
			spec.Generation.X509DataCertificates = InclusionLevel.WholeChain;

			// SigningCertificate is mandatory on validation, matching the SigningCertificateOnly
			// level used for generation just above.
			spec.Validation.SigningCertificateProperty = ValidationRequirementLevels.Must;

			// Add the preferred signature algorithms
			var sigAlg = SignatureAlgorithm.SHA256WithRSA;
			spec.SignatureAlgorithms.Add(sigAlg);
			spec.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms().Where(d => d != sigAlg));

			// Add the preferred digest algorithms
			var digestAlg = DigestAlgorithm.SHA256;
			spec.DigestAlgorithms.Add(digestAlg);
			spec.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms().Where(d => d != digestAlg));

			// Add CAdES additional restrictions and validations
			var cadesSpec = new CadesPolicySpec();
			// The signature timestamp policy is created here, but SigAndRefs and Archive timestamp
			// policies stay null. A later propagating call therefore affects only this one.
			spec.SignatureTimestampPolicy = cadesSpec;
			cadesSpec.AddTrustArbitrator(arbitrator);
			cadesSpec.AttributeGeneration = new CadesPolicySpec.AttributeGenerationSpec();
			cadesSpec.AttributeValidation = new CadesPolicySpec.AttributeValidationSpec();

			// The timestamp policy copies the algorithm lists as they stand at this point. Later
			// edits to the signature's lists do not flow into it.
			cadesSpec.SignatureAlgorithms.AddRange(spec.SignatureAlgorithms);
			cadesSpec.DigestAlgorithms.AddRange(spec.DigestAlgorithms);

			return spec;
		}

		/// <summary>
		/// Gets a policy suitable for XMLDSig signatures.
		/// </summary>
		/// <param name="arbitrator">Trust arbitrator to be used in validation.</param>
		/// <returns>An instance of XmlPolicySpec.</returns>
		public static XmlPolicySpec GetXmlDSigBasic(ITrustArbitrator arbitrator)
		{
			return GetXmlDSigBasic(arbitrator, DigestAlgorithm.SHA256);
		}
		/// <summary>
		/// Gets a policy suitable for XMLDSig signatures.
		/// </summary>
		/// <param name="arbitrator">Trust arbitrator to be used in validation.</param>
		/// <param name="preferredDigestAlgorithm">Preferred digest algorithm when creating signatures.</param>
		/// <returns>An instance of XmlPolicySpec.</returns>
		public static XmlPolicySpec GetXmlDSigBasic(ITrustArbitrator arbitrator, DigestAlgorithm preferredDigestAlgorithm)
		{
			var spec = new XmlPolicySpec();
			spec.AddTrustArbitrator(arbitrator);

			// Only the signing certificate goes into X509Data, whereas the XAdES preset includes
			// the whole chain.
			spec.Generation.X509DataCertificates = InclusionLevel.SigningCertificateOnly;

			// Add the preferred signature algorithms
			var sigAlg = SignatureAlgorithm.GetWithRSA(preferredDigestAlgorithm);
			spec.SignatureAlgorithms.Add(sigAlg);
			spec.SignatureAlgorithms.AddRange(SignatureAlgorithm.GetSafeAlgorithms().Where(d => d != sigAlg));

			// Add the preferred digest algorithms
			spec.DigestAlgorithms.Add(preferredDigestAlgorithm);
			// If the preferred digest is not in the safe list, it is still allowed and is the only
			// extra entry.
			spec.DigestAlgorithms.AddRange(DigestAlgorithm.GetSafeAlgorithms().Where(d => d != preferredDigestAlgorithm));

			// A plain XMLDSig signature carries no SigningCertificate property, so the
			// signer-substitution finding is ignored instead of being treated as a failure.
			spec.SetFailureLevel(ValidationItemTypes.SignatureVulnerableToSignerSubstitution, ValidationFailureLevels.Ignore);

			return spec;
		}
		#endregion

		/// <summary>
		/// Options for the generation of signatures.
		/// </summary>
		public class GenerationSpec
		{
			public GenerationSpec()
			{
				// Exclusive canonicalization is the single default transform. Code that replaces
				// this list also removes it.
				this.XmlTransformations = new List<XmlTransformation> { XmlTransformation.ExclusiveC14N };
			}

			private bool _includeSignaturePolicyIdentifierProperty;

			/// <summary>
			/// Indicates whether to include the XAdES SignaturePolicyIdentifier signed property.
			/// </summary>
			public bool IncludeSignaturePolicyIdentifierProperty
			{
				get { return _includeSignaturePolicyIdentifierProperty; }
				set { _includeSignaturePolicyIdentifierProperty = value; }
			}

			private bool _includeSigningTimeProperty;

			/// <summary>
			/// Indicates whether to include the XMLDSig SigningTime signed property.
			/// </summary>
			public bool IncludeSigningTimeProperty
			{
				get { return _includeSigningTimeProperty; }
				set { _includeSigningTimeProperty = value; }
			}

			private InclusionLevel _includeSigningCertificateProperty;

			/// <summary>
			/// Indicates whether to include the XAdES SigningCertificate signed property.
			/// </summary>
			public InclusionLevel IncludeSigningCertificateProperty
			{
				get { return _includeSigningCertificateProperty; }
				set { _includeSigningCertificateProperty = value; }
			}

			private bool _includeKeyValue;

			/// <summary>
			/// Indicates whether to include the XMLDSig KeyInfo.KeyValue element with the public key of the signing certificate.
			/// </summary>
			public bool IncludeKeyValue
			{
				get { return _includeKeyValue; }
				set { _includeKeyValue = value; }
			}

			private bool _includeCompleteCertificateReferences;

			/// <summary>
			/// Indicates whether to include the XAdES CompleteCertificateRefs unsigned property.
			/// </summary>
			public bool IncludeCompleteCertificateReferences
			{
				get { return _includeCompleteCertificateReferences; }
				set { _includeCompleteCertificateReferences = value; }
			}

			private bool _includeCompleteRevocationReferences;

			/// <summary>
			/// Indicates whether to include the XAdES CompleteRevocationRefs unsigned property.
			/// </summary>
			public bool IncludeCompleteRevocationReferences
			{
				get { return _includeCompleteRevocationReferences; }
				set { _includeCompleteRevocationReferences = value; }
			}

			private bool _includeCertificateValues;

			/// <summary>
			/// Indicates whether to include the XAdES CertificateValues unsigned property.
			/// </summary>
			public bool IncludeCertificateValues
			{
				get { return _includeCertificateValues; }
				set { _includeCertificateValues = value; }
			}

			private bool _includeRevocationValues;

			/// <summary>
			/// Indicates whether to include the XAdES RevocationValues unsigned property.
			/// </summary>
			public bool IncludeRevocationValues
			{
				get { return _includeRevocationValues; }
				set { _includeRevocationValues = value; }
			}

			/// <summary>
			/// [Obsolete] Indicates whether to include X509Data KeyInfo element in the XMLDSig signature.
			/// </summary>
			[Obsolete("The name of this property is misleading. It has been renamed to X509DataCertificates. See also X509DataFields.")]
			public InclusionLevel IncludeX509Data { get { return this.X509DataCertificates; } set { this.X509DataCertificates = value; } }
			/// <summary>
			/// This field backs both X509DataCertificates and the obsolete IncludeX509Data, so the
			/// two properties always read and write the same value.
			/// </summary>
			private InclusionLevel _includeX509Data;

			/// <summary>
			/// Indicates which certificates to include in the X509Data KeyInfo element in the XMLDSig signature.
			/// Note that to include X509Data in the XML signature, the SetX509DataFields method must be called
			/// to indicate which fields are to be included (such as X509Certificate, X509IssuerSerial, etc).
			/// </summary>
			public InclusionLevel X509DataCertificates
			{
				get { return _includeX509Data; }
				set { _includeX509Data = value; }
			}

			private X509DataFields _x509DataFields;

			/// <summary>
			/// Indicates which additional fields to include, beyond the X509Certificate element in the X509Data KeyInfo element. The default is X509DataFields.None, i.e. only the X509Certificate element is included.
			/// The X509DataCertificates property must also be set to a value different than InclusionLevel.None or this property will be irrelevant.
			/// </summary>
			public X509DataFields X509DataFields
			{
				get { return _x509DataFields; }
				set { _x509DataFields = value; }
			}

			private bool _omitSignatureElementIds;

			/// <summary>
			/// Indicates whether to omit the Id attribute in the Signature element.
			/// </summary>
			/// <remarks>
			/// Usually, the Id attribute must exist in order to lay the various qualifying properties.
			/// The only case in which they can be omitted is when all qualifying properties in the signature are empty.
			/// </remarks>
			public bool OmitSignatureElementIds
			{
				get { return _omitSignatureElementIds; }
				set { _omitSignatureElementIds = value; }
			}

			/// <summary>
			/// Gets or sets the list of XML transforms to be used in the signature.
			/// </summary>
			public List<XmlTransformation> XmlTransformations { get; set; }

			private GenerationRequirementLevels _signatureTimestamp;

			/// <summary>
			/// The generation requirement of the SignatureTimestamp unsigned property.
			/// </summary>
			public GenerationRequirementLevels SignatureTimestamp
			{
				get { return _signatureTimestamp; }
				set { _signatureTimestamp = value; }
			}

			private GenerationRequirementLevels _sigAndRefsTimestamp;

			/// <summary>
			/// The generation requirement of the SigAndRefsTimestamp unsigned property.
			/// </summary>
			public GenerationRequirementLevels SigAndRefsTimestamp
			{
				get { return _sigAndRefsTimestamp; }
				set { _sigAndRefsTimestamp = value; }
			}

			private GenerationRequirementLevels _archiveTimestamp;

			/// <summary>
			/// The generation requirement of the ArchiveTimestamp unsigned property.
			/// </summary>
			public GenerationRequirementLevels ArchiveTimestamp
			{
				get { return _archiveTimestamp; }
				set { _archiveTimestamp = value; }
			}
		}

		/// <summary>
		/// Options for the validation of signatures.
		/// </summary>
		public class ValidationSpec
		{
			public ValidationSpec()
			{
				// Both lists start empty. Null is not assigned here, but the public setters allow
				// it.
				this.RequiredXmlTransformations = new List<XmlTransformation>();
				this.OptionalXmlTransformations = new List<XmlTransformation>();
			}

			private ValidationRequirementLevels _signingTimeProperty;

			/// <summary>
			/// The requirement level of the XMLDSig SigningTime attribute.
			/// </summary>
			public ValidationRequirementLevels SigningTimeProperty
			{
				get { return _signingTimeProperty; }
				set { _signingTimeProperty = value; }
			}

			private ValidationRequirementLevels _signingCertificateProperty;

			/// <summary>
			/// The requirement level of the XAdES SigningCertificate attribute.
			/// </summary>
			public ValidationRequirementLevels SigningCertificateProperty
			{
				get { return _signingCertificateProperty; }
				set { _signingCertificateProperty = value; }
			}

			private ValidationRequirementLevels _signaturePolicyIdentifierProperty;

			/// <summary>
			/// The requirement level of the XAdES SignaturePolicyIdentifier signed attribute.
			/// </summary>
			public ValidationRequirementLevels SignaturePolicyIdentifierProperty
			{
				get { return _signaturePolicyIdentifierProperty; }
				set { _signaturePolicyIdentifierProperty = value; }
			}

			private ValidationRequirementLevels _completeCertificateReferences;

			/// <summary>
			/// The requirement level of the XAdES CompleteCertificateRefs unsigned property.
			/// </summary>
			public ValidationRequirementLevels CompleteCertificateReferences
			{
				get { return _completeCertificateReferences; }
				set { _completeCertificateReferences = value; }
			}

			private ValidationRequirementLevels _completeRevocationReferences;

			/// <summary>
			/// The requirement level of the XAdES CompleteRevocationRefs unsigned property.
			/// </summary>
			public ValidationRequirementLevels CompleteRevocationReferences
			{
				get { return _completeRevocationReferences; }
				set { _completeRevocationReferences = value; }
			}

			private ValidationRequirementLevels _certificateValues;

			/// <summary>
			/// The requirement level of the XAdES CertificateValues unsigned property.
			/// </summary>
			public ValidationRequirementLevels CertificateValues
			{
				get { return _certificateValues; }
				set { _certificateValues = value; }
			}

			private ValidationRequirementLevels _revocationValues;

			/// <summary>
			/// The requirement level of the XAdES RevocationValues unsigned property.
			/// </summary>
			public ValidationRequirementLevels RevocationValues
			{
				get { return _revocationValues; }
				set { _revocationValues = value; }
			}

			private ValidationRequirementLevels _signatureTimestamp;

			/// <summary>
			/// The requirement level of the SignatureTimestamp unsigned property.
			/// </summary>
			public ValidationRequirementLevels SignatureTimestamp
			{
				get { return _signatureTimestamp; }
				set { _signatureTimestamp = value; }
			}

			private ValidationRequirementLevels _sigAndRefsTimestamp;

			/// <summary>
			/// The requirement level of the SigAndRefsTimestamp unsigned property.
			/// </summary>
			public ValidationRequirementLevels SigAndRefsTimestamp
			{
				get { return _sigAndRefsTimestamp; }
				set { _sigAndRefsTimestamp = value; }
			}

			private ValidationRequirementLevels _archiveTimestamp;

			/// <summary>
			/// The requirement level of the ArchiveTimestamp unsigned property.
			/// </summary>
			public ValidationRequirementLevels ArchiveTimestamp
			{
				get { return _archiveTimestamp; }
				set { _archiveTimestamp = value; }
			}

			/// <summary>
			/// Required XML transformations list.
			/// </summary>
			public List<XmlTransformation> RequiredXmlTransformations { get; set; }

			/// <summary>
			/// Optional XML transformations list.
			/// </summary>
			public List<XmlTransformation> OptionalXmlTransformations { get; set; }
		}
	}
}
