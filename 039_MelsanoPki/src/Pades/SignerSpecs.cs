using Melsano.Pki.Cades;
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Pades
{
    /// <summary>
    /// Represents the options for producing a PAdES signature.
    /// </summary>
	public partial class SignerSpecs
	{
        /// <summary>
        /// Defines the signer specifications
        /// </summary>
		public SignerSpecs()
		{
			// Both specs are created here so that fresh instances never return null for them; a
			// caller can still set them to null later.
			AttributeGeneration = new AttributeGenerationSpec();
			AttributeValidation = new AttributeValidationSpec();
		}

        /// <summary>
        /// Gets or sets the OID of the signature policy
        /// </summary>
		public string PolicyOid { get; set; }

        /// <summary>
        /// Gets or sets the digest of the signature policy
        /// </summary>
		public DigestAlgorithmAndValue PolicyDigest { get; set; }

        /// <summary>
        /// Gets or sets the URI of the signature policy
        /// </summary>
		public Uri PolicyUri { get; set; }

        /// <summary>
        /// Gets or sets the signed attributes generation specification
        /// </summary>
		public AttributeGenerationSpec AttributeGeneration { get; set; }

        /// <summary>
        /// Gets or sets the signed attributes validation specification
        /// </summary>
		public AttributeValidationSpec AttributeValidation { get; set; }

        /// <summary>
        /// Gets or sets whether the SigningCertificate attribute (V1) must be used
        /// </summary>
		internal bool ForceSigningCertificateV1 { get; set; }

		#region Class AttributeGenerationSpec

		/// <summary>
		/// Specification of parameters for the (CAdES-like) signed attributes generation.
		/// </summary>
		public class AttributeGenerationSpec
		{
            /// <summary>
            /// Defines the attributes generation specification
            /// </summary>
			public AttributeGenerationSpec()
			{
				// The signing certificate attribute, the M entry and LTV are on by default; every
				// other bool option starts false and every enum option starts at its default
				// value.
				IncludeCmsSigningCertificateAttribute = true;
				IncludeSigningDateM = true;
				EnableLtv = true;
			}

            /// <summary>
            /// Determines whether the CMS SigningCertificate(V2) attribute will be included in the signature
            /// </summary>
			public bool IncludeCmsSigningCertificateAttribute { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the CMS SignatureTimestamp attribute
            /// </summary>
			public GenerationRequirementLevels CmsSignatureTimestamp { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the PAdES Filter entry
            /// </summary>
			public PadesFilters Filter { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the PAdES SubFilter entry
            /// </summary>
			public PadesSubFilters SubFilter { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the M entry within the Signature dictionary
            /// </summary>
			public bool IncludeSigningDateM { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the CMS SignaturePolicyIdentifier attribute
            /// </summary>
			public bool IncludeSignaturePolicyIdentifier { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the CMS SignaturePolictyQualifiers attribute
            /// </summary>
			public CadesPolicySpec.SignaturePolicyQualifiers SignaturePolicyQualifiers { get; set; }

            /// <summary>
            /// Gets or sets the setting to activate Long Term Validation (LTV) support.
            /// <para>
            /// When disabled:
            /// <list type="bullet">
            /// <item><description><see cref="CmsSignatureTimestamp"/> may not be <see cref="GenerationRequirementLevels.Must"/>.</description></item>
            /// <item><description><see cref="DocumentTimestamp"/> may not be <see cref="GenerationRequirementLevels.Must"/>.</description></item>
            /// </list>
            /// </para>
            /// <para>
            /// PAdES-LTV uses the Document Security Store (DSS) dictionary. The reason behind the inclusion of DSS dictionary in a PDF within a PAdES signature is to enable the validation of the signature in a prompt and independent way (conforming to the PAdES "LTV Enabling Approach").
            /// </para>
            /// </summary>
			public bool EnableLtv { get; set; }

            /// <summary>
            /// Gets or sets the generation requirement for the document timestamp
            /// </summary>
			internal GenerationRequirementLevels DocumentTimestamp { get; set; }

            /// <summary>
            /// Gets or sets the extra VRI entries
            /// </summary>
			internal List<VriCustomEntry> ExtraVriEntries { get; set; }
		}

		#endregion

		#region Class AttributeValidationSpec

		/// <summary>
		/// Specification of parameters for the PAdES signed attributes validation.
		/// </summary>
		public class AttributeValidationSpec
		{
            /// <summary>
            /// Defines the attributes validation specification
            /// </summary>
			public AttributeValidationSpec()
			{
				// By default a CMS SigningTime attribute is not accepted and a signing certificate
				// attribute is required; the remaining levels start at the enum's default value.
				CmsSigningTime = ValidationRequirementLevels.MustNot;
				SigningCertificateAttribute = ValidationRequirementLevels.Must;
			}

            /// <summary>
            /// Gets or sets the validation requirement for the CMS SigningTime attribute
            /// </summary>
			public ValidationRequirementLevels CmsSigningTime { get; set; }

            /// <summary>
            /// Gets or sets the validation requirement for the CMS SigningCertificate(V2) attribute
            /// </summary>
            public ValidationRequirementLevels SigningCertificateAttribute { get; set; }

            /// <summary>
            /// Gets or sets the validation requirement for the CMS SignaturePolicyIdentifier attribute
            /// </summary>
            public ValidationRequirementLevels SignaturePolicyIdentifier { get; set; }

            /// <summary>
            /// Gets or sets the validation requirement for the CMS SignatureTimestamp attribute
            /// </summary>
            /// <remarks>
            /// The value set must never be lower than what is 
            /// specified in AttributeGenerationSpec.CMSSignatureTimestamp
            /// </remarks>
            public ValidationRequirementLevels CmsSignatureTimestamp { get; set; }

            /// <summary>
            /// Gets or sets the validation requirement for the document timestamp
            /// </summary>
            public ValidationRequirementLevels DocumentTimestamp { get; set; }

            /// <summary>
            /// Gets or sets the DSS validation requirement specifications. The Dictionary identifies 
            /// the entry being required (e.g. DSS.Certs) and the validation level assigned 
            /// </summary>
            public Dictionary<PadesDssEntries, ValidationRequirementLevels> Dss { get; set; } = new Dictionary<PadesDssEntries, ValidationRequirementLevels>();

            /// <summary>
            /// Gets or sets the VRI validation requirement specifications. The Dictionary identifies 
            /// the entry being required (e.g. VRI.Cert) and the validation level assigned 
            /// </summary>
            public Dictionary<PadesVriEntries, ValidationRequirementLevels> Vri { get; set; } = new Dictionary<PadesVriEntries, ValidationRequirementLevels>();
		}

		#endregion
    }

    #region Class StamperSpec

    /// <summary>
    /// Represents the options for stamping a PAdES signature.
    /// </summary>
    public class StamperSpecs
    {
        /// <summary>
        /// Defines the stamper specification
        /// </summary>
        public StamperSpecs()
        {
            // LTV is on by default, and the timestamp spec is never null in a new instance.
            EnableLtv = true;
            TimestampValidationSpec = new CadesPolicySpec();
        }

        /// <summary>
        /// Gets or sets the specification of a timestamp to be used in signatures made by this instance.
        /// <para>
        /// This field is used to specify a binding TSA policy, including all parameters that must be met by the issuer TSP,
        /// TSA certificate, etc.
        /// </para>
        /// <para>
        /// Be aware that, if enabled, extra time will be spent during signing.
        /// </para>
        /// </summary>
        public CadesPolicySpec TimestampValidationSpec { get; set; }

        /// <summary>
        /// Gets or sets whether to enable Long Term Validation (LTV) support.
        /// <para>
        /// When disabled, <see cref="TimestampValidationSpec"/> should be null.
        /// </para>
        /// <para>
        /// PAdES-LTV uses the Document Security Store (DSS) dictionary. The reason behind the inclusion of DSS dictionary in a PDF within a PAdES signature is to enable the validation of the signature in a prompt and independent way (conforming to the PAdES "LTV Enabling Approach").
        /// </para>
        /// </summary>
        public bool EnableLtv { get; set; }
    }

    #endregion
}
