using Melsano.TelreTo.Site.Classes.FaceTec.Api;
using Melsano.FaceTec.Engine;
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    /// <summary>
    /// Raw v10 session reply from the face-scanning server; typically only the result object
    /// matching the session kind is filled.
    /// </summary>
    public class FaceTecV10ServerSessionResponse
    {
        // The blob to give native to parse
        public byte[] ResponseBlob { get; set; }

        // OPTIONAL - For Offline Processing
        // Only used when using the new FaceTecFramework and stored offline data for iOS.
        public string RequestExtras { get; set; }

        /// <summary>
        /// Nullable, because not every reply is tied to a launch.
        /// </summary>
        public Guid? LaunchId { get; set; }
        public byte[] SessionHistoryData { get; set; }
        /// <summary>
        /// Reports whether the replay check was actually consulted for this session.
        /// </summary>
        public bool ReplayCheckConsulted { get; set; }

        public FaceTecServerInfo ServerInfo { get; set; }
        public FaceTecCallData CallData { get; set; }

        /// <summary>
        /// Filled when the result was retrieved from session history rather than a live scan.
        /// </summary>
        public FaceTecV10HistoryResult HistoryResult { get; set; }
        public FaceTecV10ServerLiveness3dResult Liveness3dResult { get; set; }
        public FaceTecV10ServerLiveness3dMatch3d3dResult Liveness3dMatch3d3dResult { get; set; }
        public FaceTecV10ServerIdScanOnlyResult IdScanOnlyResult { get; set; }
        public FaceTecV10ServerIdScanMatch3d2dResult IdScanMatch3d2dResult { get; set; }
    }

    /// <summary>
    /// History lookup outcome; Status tells whether either of the history results can be used.
    /// </summary>
    public class FaceTecV10HistoryResult
    {
        public FaceTecV10SessionHistoryRetrievalStatus Status { get; set; }

        public FaceTecV10Liveness3dMatch3d3dHistoryResult Match3D3DHistoryResult { get; set; }
        public FaceTecV10Liveness3dHistoryResult Liveness3DHistoryResult { get; set; }
    }

    /// <summary>
    /// History result keeps only the status, image sequence and metadata, with no FaceMap.
    /// </summary>
    public class FaceTecV10Liveness3dHistoryResult
    {
        public FaceTecV10LivenessStatus LivenessStatus { get; set; }
        public byte[] AuditTrailImageSequence { get; set; }

        public FaceTecV10SessionMetadata SessionMetadata { get; set; }
    }

    /// <summary>
    /// History variant of Liveness 3D that also keeps the match level.
    /// </summary>
    public class FaceTecV10Liveness3dMatch3d3dHistoryResult
        : FaceTecV10Liveness3dHistoryResult
    {
        public int MatchLevel { get; set; }
    }

    /// <summary>
    /// Live Liveness 3D result from a v10 session.
    /// </summary>
    public class FaceTecV10ServerLiveness3dResult
    {
        public bool Success { get; set; }

        public string PlatformType { get; set; }
        public string DeviceSdkVersion { get; set; }

        public FaceTecV10SessionMetadata SessionMetadata { get; set; }

        public string SessionExtraFlags { get; set; } // Additional session information

        // If actual success state is false, this value is set to unknown.
        // The flag is also set to unknown if a session token check actually fails, since
        // the session itself cannot be trusted as if it was produced with the official FaceTec Flow.
        public FaceTecV10LivenessStatus? LivenessStatus { get; set; }

        public byte[]? FaceMap { get; set; }
        public byte[]? OfficialIDPhotoImage { get; set; }
        public byte[]? AuditTrailImage { get; set; }
    }

    /// <summary>
    /// Liveness 3D result that also matched against the enrollment FaceMap sent in the request.
    /// </summary>
    public class FaceTecV10ServerLiveness3dMatch3d3dResult
        : FaceTecV10ServerLiveness3dResult
    {
        public int MatchLevel { get; set; }
    }

    /// <summary>
    /// v10 ID-scan result; the typed statuses are nullable because the server may omit them.
    /// </summary>
    public class FaceTecV10ServerIdScanOnlyResult
    {
        public bool Success { get; set; }

        public FaceTecV10SessionMetadata SessionMetadata { get; set; }

        public string SessionExtraFlags { get; set; } // Additional session information

        public FaceTecV10PhotoIDScanNextStep? PhotoIDNextStep { get; set; }
        /// <summary>
        /// Kept as a string, unlike the v9 storage, which keeps an integer.
        /// </summary>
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

        // Optional - Cropped Document Front
        public byte[] PhotoIDFrontImage { get; set; }
        // Optional - Cropped Document Back
        public byte[] PhotoIDBackImage { get; set; }

        // Will be set to true if ID scan session successfully matches a loaded OCR Template and successfully extracts data using that OCR Template.
        // Will be left out or set to false if ID scan session did not match a loaded OCR Template.
        // If an OCR Template was not loaded on the Client to setup the session to look for,the ExtractedOCRData field will not be included and this flag will be left out or set to false.
        public bool? DidMatchIDScanToOCRTemplate { get; set; }

        // OPTIONAL - Unexpected Media Found
        // Would be set to true if FaceTec SDK encountered unexpected media 
        public bool? UnexpectedMediaEncounteredAtLeastOnce { get; set; }

        /// <summary>
        /// Identifier of the ID-scan session as given by the server.
        /// </summary>
        public string IdScanSessionId { get; set; }

        // Optional - Document Data as extracted by OCR step
        public string DocumentData { get; set; }

        // Optional - Cropped Faces
        public byte[] PhotoIDFaceCrop { get; set; }

        // Optional - Cropped Document
        public byte[] PhotoIDFrontCrop { get; set; }

        // Optional - Cropped Back
        public byte[] PhotoIDBackCrop { get; set; }

        // Optional - Cropped Signatures
        public byte[] PhotoIDPrimarySignatureCrop { get; set; }
        /// <summary>
        /// The secondary signature crop may be missing even when the primary one is present.
        /// </summary>
        public byte[] PhotoIDSecondarySignatureCrop { get; set; }

        // Optional - Cropped Scanned NFC Data Images
        public byte[] ExtractedNFCImage { get; set; }

        // Optional - ID Tampering Evidence Check
        public byte[] PhotoIDTamperingEvidenceFrontImage { get; set; }
        /// <summary>
        /// The tampering evidence images are optional and may be absent.
        /// </summary>
        public byte[] PhotoIDTamperingEvidenceBackImage { get; set; }

        // Optional - Extracted Barcode Data
        public object BarcodeData { get; set; }

        // Optional - OCR'ed Data
        public object NfcData { get; set; }
        /// <summary>
        /// The OCR payloads stay untyped objects so their JSON shape passes through unchanged.
        /// </summary>
        public object AutoExtractedOCRData { get; set; }
        public object UserConfirmedExtractedData { get; set; }
        public object TemplateInfo { get; set; }
    }

    /// <summary>
    /// ID scan that was also matched to a FaceMap.
    /// </summary>
    public class FaceTecV10ServerIdScanMatch3d2dResult
        : FaceTecV10ServerIdScanOnlyResult
    {
        public int MatchLevel { get; set; }
        /// <summary>
        /// Present only when NFC data was available to match.
        /// </summary>
        public int? MatchLevelNFCToFaceMap { get; set; }
        public string? FaceMapAgeEstimateV2Group { get; set; }
    }
}
