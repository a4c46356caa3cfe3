namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Values are persisted in decision metadata, so never reuse 11 or 12; new strategies must take
    /// numbers above 24.
    /// </summary>
    public enum FaceTecIdScanValidationStrategies
    {
        OcrTemplateMatching = 1,
        FrontFieldsLegibility = 2,
        DateOfExpiration = 3,
        CountryAllowance = 4,
        ExpectedDocumentType = 5,
        ExpectedIdNumber = 6,
        FaceToDocumentMatchLevel = 7,
        MrzLegibility = 8,
        MrzChecksum = 9,
        ExpectedMrzIdNumber = 10,

        /// <summary>
        /// Kept so historical id-scan decision metadata still deserializes. Use <see cref="ExpectedMrzName"/> instead.
        /// </summary>
        [System.Obsolete("Kept so historical id-scan decision metadata still deserializes. Use ExpectedMrzName instead.")]
        ExpectedMrzLastName = 11,

        /// <summary>
        /// Kept so historical id-scan decision metadata still deserializes. Use <see cref="ExpectedMrzName"/> instead.
        /// </summary>
        [System.Obsolete("Kept so historical id-scan decision metadata still deserializes. Use ExpectedMrzName instead.")]
        ExpectedMrzFirstName = 12,

        /// <summary>
        /// Values resume at 13 after the two obsolete members so stored numbers keep their meaning.
        /// </summary>
        FullIdStatus = 13,
        FaceOnDocumentStatus = 14,
        TextOnDocumentStatus = 15,
        MrzStatus = 16,
        WatermarkAndHologramStatus = 17,
        IdFoundWithoutQualityIssueDetected = 18,
        IdFacePhotoFoundWithoutQualityIssueDetected = 19,
        IsUniversalIdMode = 20,
        ExpectedMediaStatus = 21,
        UnexpectedMediaEncountered = 22,
        ExpectedMrzName = 23,
        ExpectedMrzDateOfBirth = 24
    }
}
