/*
 * Describes a file attached to a holder and turns its typed values into the string codes the
 * database stores. Each [NotMapped] typed property has a mapped code property whose getter encodes
 * and whose setter decodes, so EF reads and writes only the codes. File types are plain strings.
 * Values starting with '@' pass through HolderFileTypeEncoding unchanged, and standard types are
 * translated through lookup tables built once from HolderFileTypes.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class HolderFile
{
	public const int TypeCodeMaxLength = 16;

	public Guid Id { get; set; }
	public Guid? SourceStorageId { get; set; }
	public Guid? SourceSignatureStorageId { get; set; }
	public Guid HolderId { get; set; }
	public Holder Holder { get; set; }

	[Required]
	[MaxLength(200)]
	public string FileName { get; set; }

	[Required]
	[MaxLength(255)]
	public string MimeType { get; set; }

	public Geolocation Geolocation { get; set; }

	public bool FromPreValidation { get; set; }

	[NotMapped]
	public string Type { get; set; } // Is string instead of HolderFileTypes because Partner might send a custom code!

	[Required]
	[MaxLength(TypeCodeMaxLength)]
	public string TypeCode // Is string instead of HolderFileTypes because Partner might send a custom code!
	{
		get { return HolderFileTypeEncoding.GetCode(Type); }
		set { Type = HolderFileTypeEncoding.GetType(value); }
	}

	[NotMapped]
	public HolderFileSubtypes? Subtype { get; set; }

	[MaxLength(8)]
	public string SubtypeCode
	{
		get
		{
			if (!Subtype.HasValue)
			{
				return null;
			}

			return EnumEncoding.GetCode(Subtype.Value);
		}
		set
		{
			// A null or empty stored code decodes to no subtype, and no subtype writes back as
			// null.
			Subtype = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<HolderFileSubtypes>(value);
		}
	}

	[NotMapped]
	public DocumentParts? DocumentPart { get; set; }

	[MaxLength(3)]
	public string DocumentPartCode
	{
		get
		{
			if (!DocumentPart.HasValue)
			{
				return null;
			}

			return EnumEncoding.GetCode(DocumentPart.Value);
		}
		set
		{
			DocumentPart = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<DocumentParts>(value);
		}
	}

	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }
	public DateTime CreationDateUtc
	{
		get { return CreationDate.UtcDateTime; }
		// The stored value is taken as UTC. Reading converts any offset, so 10:00+02:00 is saved
		// as 08:00.
		set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
	}
}

public static class HolderFileTypeEncoding
{
	public const char CustomPrefix = '@';

	static readonly Dictionary<string, string> standardCodes = Enum.GetValues<HolderFileTypes>().ToDictionary(t => t.ToString(), t => EnumsExtensions.GetCode(t));
	/// <summary>
	/// Reverse of standardCodes. ToDictionary throws if two types share a code, which fails the
	/// class's static initialization.
	/// </summary>
	static readonly Dictionary<string, string> standardTypes = standardCodes.ToDictionary(kv => kv.Value, kv => kv.Key);

	public static bool IsExtraType(string typeOrCode) => typeOrCode.StartsWith(CustomPrefix);

	public static string GetCode(string type)
	{
		if (!IsExtraType(type))
		{
			// A standard type missing from the table throws KeyNotFoundException; '@'-prefixed
			// values are returned as-is in both directions.
			return standardCodes[type];
		}

		return type;
	}

	public static string GetType(string code)
	{
		if (!IsExtraType(code))
		{
			return standardTypes[code];
		}

		return code;
	}
}
