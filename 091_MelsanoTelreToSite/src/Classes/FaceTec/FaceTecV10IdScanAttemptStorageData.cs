/*
 * Holds what is kept of one version-10 ID scan attempt: the pass flag, the status of each document
 * check, cropped and full images as raw bytes, extracted data in loosely typed fields, and session
 * and server metadata. A subclass adds the match levels from comparing the scan with a face map.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// The stored record of a FaceTec V10 ID scan attempt: the document checks, images and extracted
/// data the factory copies from the server's ID scan result.
/// </summary>
public class FaceTecV10IdScanAttemptStorageData
    : IFaceTecV10AttemptStorageData, IFaceTecIdScanAttemptStorageData
{
    /// <summary>
    /// Both classes report 10, since the derived type does not override this.
    /// </summary>
    public virtual int GetVersion()
    {
        return 10;
    }

    public bool Success { get; set; }
    public string DocumentData { get; set; }
    public string IdScanSessionId { get; set; }
    /// <summary>
    /// The status properties are nullable so a record can hold a check that has no value.
    /// </summary>
    public FaceTecV10PhotoIDScanNextStep? PhotoIDNextStep { get; set; }
    public string IdScanAgeEstimateV2Group { get; set; }
    public FaceTecV10FullIDStatus? FullIDStatus { get; set; }
    public FaceTecV10DigitalSpoofStatus? ExpectedMediaStatus { get; set; }
    public FaceTecV10NfcStatus? NfcStatus { get; set; }
    public FaceTecV10NfcAuthenticationStatus? NfcAuthenticationStatus { get; set; }
    public FaceTecV10BarcodeStatus? BarcodeStatus { get; set; }
    public FaceTecV10MrzStatus? MrzStatus { get; set; }
    public FaceTecV10FaceOnDocumentStatus? FaceOnDocumentStatus { get; set; }
    public FaceTecV10TextOnDocumentStatus? TextOnDocumentStatus { get; set; }
    public FaceTecV10WatermarkAndHologramStatus? WatermarkAndHologramStatus { get; set; }
    public bool? IdFacePhotoFoundWithoutQualityIssueDetected { get; set; }
    public bool? IsUniversalIDMode { get; set; }
    public bool? IdFoundWithoutQualityIssueDetected { get; set; }
    public bool? DidMatchIDScanToOCRTemplate { get; set; }
    public bool? UnexpectedMediaEncounteredAtLeastOnce { get; set; }

    /// <summary>
    /// Images are kept as raw bytes, and any of them may be null.
    /// </summary>
    public byte[] PhotoIDFaceCrop { get; set; }
    public byte[] PhotoIDFrontCrop { get; set; }
    public byte[] PhotoIDBackCrop { get; set; }
    public byte[] PhotoIDFrontImage { get; set; }
    public byte[] PhotoIDBackImage { get; set; }
    public byte[] PhotoIDPrimarySignatureCrop { get; set; }
    public byte[] PhotoIDSecondarySignatureCrop { get; set; }
    public byte[] ExtractedNFCImage { get; set; }
    public byte[] PhotoIDTamperingEvidenceFrontImage { get; set; }
    public byte[] PhotoIDTamperingEvidenceBackImage { get; set; }

    /// <summary>
    /// Typed as object, so the data is kept in whatever shape it was assigned.
    /// </summary>
    public object BarcodeData { get; set; }
    public object NfcData { get; set; }
    public object AutoExtractedOCRData { get; set; }
    public object UserConfirmedExtractedData { get; set; }
    public object TemplateInfo { get; set; }

    public FaceTecV10SessionMetadata SessionMetadata { get; set; }
    public string SessionExtraFlags { get; set; }
    public FaceTecServerInfo ServerInfo { get; set; }
}

/// <summary>An ID scan attempt matched against the session's face map.</summary>
public class FaceTecV10IdScanMatch3d2dAttemptStorageData
    : FaceTecV10IdScanAttemptStorageData
{
    /// <summary>
    /// MatchLevel always has a value, while the NFC-to-face-map level is nullable and may be
    /// absent.
    /// </summary>
    public int MatchLevel { get; set; }
    public int? MatchLevelNFCToFaceMap { get; set; }
    public string FaceMapAgeEstimateV2Group { get; set; }
}
