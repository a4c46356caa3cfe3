/*
 * Converts FaceTec document types to and from the OCR definition strings used for them.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class FaceTecDocumentTypesExtensions
{
    public static string ToFaceTecOcrDefinition(this FaceTecDocumentTypes documentType) {
        return documentType switch {
            FaceTecDocumentTypes.GovernmentIssuedPhotoId => "Government Issued Photo ID",
            FaceTecDocumentTypes.Passport => "Passport",
            _ => throw new NotImplementedException(),
        };
    }

    public static FaceTecDocumentTypes? FromFaceTecOcrDefinition(this string ocrDefinition) {
        // Null, empty or whitespace-only input returns null without scanning the enum.
        if (string.IsNullOrWhiteSpace(ocrDefinition)) return null;
        // Tries each enum value in turn, comparing its definition with the trimmed input while
        // ignoring case; for example " passport " yields Passport. Every enum value must have a
        // definition, or this loop throws.
        foreach (var documentType in Enum.GetValues<FaceTecDocumentTypes>()) {
            if (documentType.ToFaceTecOcrDefinition().Equals(ocrDefinition.Trim(), StringComparison.InvariantCultureIgnoreCase)) {
                return documentType;
            }
        }
        return null;
    }
}
