using Melsano.TelreTo.Api;
using System.Text.RegularExpressions;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Resolves the identification document type reported by FaceKiosk Cloud (a free-text string) into the
/// <see cref="IdentificationDocumentTypes"/> enum.
/// </summary>
public static class IdentificationDocumentTypeResolver
{
	/// <summary>Resolves a raw document type string to the enum. A blank value or a blank-equivalent one
	/// (UNSET or UNKNOWN) maps to null (not reported); a non blank value that matches no listed document
	/// type maps to the unknown identification document type.</summary>
	public static IdentificationDocumentTypes? Resolve(string rawDocumentType)
	{
		// Null, empty and whitespace-only values all mean not reported.
		if (String.IsNullOrWhiteSpace(rawDocumentType))
		{
			return null;
		}

		// Trim, then uppercase, then collapse each run of spaces into one underscore: " driver
		// license " becomes "DRIVER_LICENSE". Tabs and hyphens are left as they are, so
		// "driver-license" falls through to the unknown type.
		var normalized = spaceRuns.Replace(rawDocumentType.Trim().ToUpperInvariant(), "_");

		return normalized switch
		{
			"UNSET" => null,
			"UNKNOWN" => null,
			"GOVERNMENT_ISSUED_PHOTO_ID" => IdentificationDocumentTypes.PhotoIdentification,
			"NATIONAL_ID" => IdentificationDocumentTypes.PhotoIdentification,
			"DRIVER_LICENSE" => IdentificationDocumentTypes.DriversLicence,
			"PASSPORT" => IdentificationDocumentTypes.Passport,
			"FOREIGN_ID" => IdentificationDocumentTypes.ForeignId,
			"MILITARY_ID" => IdentificationDocumentTypes.MilitaryId,
			"PROFESSIONAL_ID" => IdentificationDocumentTypes.ProfessionalId,
			"STUDENT_ID" => IdentificationDocumentTypes.StudentIdDocument,
			// A non blank, unlisted value: FaceKiosk reported a document type that no listed one matches.
			_ => IdentificationDocumentTypes.UnknownIdentificationDocument,
		};
	}

	/// <summary>
	/// Matches only the space character, not other whitespace; trimming runs first, so no leading
	/// or trailing underscore results.
	/// </summary>
	private static readonly Regex spaceRuns = new(" +", RegexOptions.Compiled);
}
