using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class HolderType : IEntity, IHasId
{
	public Guid Id { get; set; }
	public Guid CertificationAuthorityId { get; set; }
	public CertificationAuthority CertificationAuthority { get; set; }

	[Required]
	[MaxLength(200)]
	public string Name
	{
		get { return name; }
		set
		{
			name = value;
			// Keeps the normalized copy in step, since it has only a private setter; null stays
			// null.
			NormalizedName = value?.DbNormalize();
		}
	}
	string name;

	[MaxLength(200)]
	public string NormalizedName { get; private set; }

	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }
	public DateTime CreationDateUtc
	{
		get { return CreationDate.UtcDateTime; }
		// The stored value is read as UTC.
		set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
	}

	[NotMapped]
	public DateTimeOffset UpdateDate { get; set; }
	public DateTime UpdateDateUtc
	{
		get { return UpdateDate.UtcDateTime; }
		set { UpdateDate = new DateTimeOffset(value, TimeSpan.Zero); }
	}

	[MaxLength(50)]
	public string Code
	{
		get { return code; }
		set
		{
			code = value;
			// Keeps the normalized copy in step; null stays null.
			NormalizedCode = value?.DbNormalize();
		}
	}
	string code;

	[MaxLength(50)]
	public string NormalizedCode { get; private set; }

	public List<Order> Orders { get; set; }

	public List<AllowedHolderType> AllowingCertificateTypes { get; set; }

	/// <summary>
	/// HolderFileTypes as a comma-separated list of codes, stored in the Database
	/// Use <see cref="RequiredDocumentTypes"/> to get or set its actual types
	/// </summary>
	public string RequiredDocumentTypeCodes
	{
		// A null list is stored as "", never null. Standard types are stored by code, and "@abc"
		// stays "@abc".
		get { return encodeDocumentTypes(RequiredDocumentTypes); }
		// Reading back always gives a non-null list, empty for null or "".
		set { RequiredDocumentTypes = decodeDocumentTypes(value); }
	}

	/// <summary>
	/// HolderFileTypes as a list of (string) types/codes as used by the Api/sotred in the Partner database
	/// </summary>
	[NotMapped]
	public List<string> RequiredDocumentTypes { get; set; }

	/// <summary>
	/// HolderFileTypes as a comma-separated list of codes, stored in the Database
	/// Use <see cref="OptionalDocumentTypes"/> to get or set its actual types
	/// </summary>
	public string OptionalDocumentTypeCodes
	{
		get { return encodeDocumentTypes(OptionalDocumentTypes); }
		set { OptionalDocumentTypes = decodeDocumentTypes(value); }
	}

	/// <summary>
	/// Custom codes must not contain a comma, or they come back as several entries.
	/// </summary>
	static string encodeDocumentTypes(List<string> codes) => string.Join(DocumentTypeCodesSeparator, (codes ?? new List<string>()).Select(HolderFileTypeEncoding.GetCode));
	static List<string> decodeDocumentTypes(string value) => (value ?? string.Empty).Split(DocumentTypeCodesSeparator, StringSplitOptions.RemoveEmptyEntries).Select(HolderFileTypeEncoding.GetType).ToList();
	const char DocumentTypeCodesSeparator = ',';
	
	/// <summary>
	/// HolderFileTypes as a list of (string) types/codes as used by the Api/sotred in the Partner database
	/// </summary>
	[NotMapped]
	public List<string> OptionalDocumentTypes { get; set; }

	public bool IsDisabled { get; set; }

	public EntityTypes EntityType => EntityTypes.HolderType;

	/// <summary>
	/// Subscriptions are keyed by the certification authority, not by the holder type.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new(CertificationAuthorityId);

	/// <summary>
	/// Returns this so it can be chained. A disabled type throws ApiException with
	/// DisabledHolderType.
	/// </summary>
	public HolderType EnsureEnabled()
	{
		if (IsDisabled)
		{
			throw new ApiException(ErrorCodes.DisabledHolderType, $"Holder type {Name} ({Id}) is disabled");
		}
		return this;
	}

	public bool ConfirmationRequired { get; set; }
}
