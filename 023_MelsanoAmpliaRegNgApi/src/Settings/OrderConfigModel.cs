/*
 * Order-related settings exposed to clients: confirmation deadlines, certificate formats, issue
 * URLs, reason lists, holder file types, and many feature toggles for validation, sale numbers,
 * biometrics, liveness and issue keys.
 */
using Melsano.AmpliaRegNg.Api.HolderFileType;
using Melsano.Amplia.Api;
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Settings
{
	public class OrderConfigModel
	{
		/// <summary>
		/// Waiting time in seconds before confirmation actions (e.g. certificate issue) may be taken.
		/// </summary>
		/// <example>
		/// 172800
		/// </example>
		public long MinConfirmationDeadline { get; set; }
		/// <summary>
		/// Deadline in seconds for confirmation action time window (e.g. certificate issue). Note: this is a end-of-day deadline (UTC-3 time zone).
		/// </summary>
		/// <example>
		/// 345600
		/// </example>
		public long MaxConfirmationDeadline { get; set; }

		public List<CertificateFormats> CertificateFormats { get; set; } = null!;
		public bool AllowUserCreateOrder { get; set; }
		public int IssuePasswordLength { get; set; }
		/// <summary>
		/// One URL per KeyMediaTypes value, and the Dictionary indexer throws KeyNotFoundException
		/// for a media type with no entry.
		/// </summary>
		public Dictionary<KeyMediaTypes, string> IssueUrls { get; set; } = null!;
		public List<OrderPendencyReasons> PendencyReasons { get; set; } = null!;
		public List<OrderDeclineReasons> DeclineReasons { get; set; } = null!;
		public List<OrderRevocationReasons> RevocationReasons { get; set; } = null!;
		public bool PublicSearchEnabled { get; set; }
		public List<string> HolderFileTypes { get; set; } = null!;
		public ConfirmationRequirementModes ConfirmationRequirementMode { get; set; }
		public bool RfbQueryEnabled { get; set; }
		public bool ValidationStepEnabled { get; set; }
		public bool IssueBeforeApprovalEnabled { get; set; }
		/// <summary>
		/// Two separate flags for sale numbers, whose values this class does not link.
		/// </summary>
		public bool SaleNumberEnabled { get; set; }
		public bool SaleNumberRequired { get; set; }
		public bool CustomNumbersEnabled { get; set; }
		public List<ExtraHolderFileType> ExtraHolderFileTypes { get; set; } = null!;
		public BiometricCollectionTypes BiometricCollectionType { get; set; }
		/// <summary>
		/// Separate delivery descriptions for the two issue keys, while DisableIssueKey1 below is a
		/// distinct flag.
		/// </summary>
		public string DeliveryMethodDescriptionForIssueKey1 { get; set; } = null!;
		public string DeliveryMethodDescriptionForIssueKey2 { get; set; } = null!;
		public bool LivenessEnabled { get; set; }
		public FieldModes BrazilIdentificationFieldMode { get; set; }
		public bool EnableValidationReverseGeolocation { get; set; }
		public bool EnableConfirmationUpdateDocuments { get; set; }
		public bool DisableIssueKey1 { get; set; }
		public bool AllowValidationAcrossRegistrationAuthorities { get; set; }
		public bool HolderEmailValidationEnabled { get; set; }
	}
}
