/*
 * Describes the ID-scan reply as typed properties on top of BaseFaceTecServerResponse. It holds
 * raw image crops, extracted document, barcode and OCR data, and nullable status flags and enum
 * integers, and ends with the ID-scan security checks. FaceTecIdScanAttemptStorageData repeats
 * these members with the same names and types, and adds storage-only fields.
 */
using System.Linq;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    /* This is the /idscan-only response we expect to receive from
     * the FaceTec ID Scan Server Node SDK for both processRequest
     * and processFrontSideRequest as they are the same response
     */
    public class FaceTecServerIdScanBaseResponse : BaseFaceTecServerResponse
    {
        /// <summary>
        /// Images and the result blob arrive as byte arrays; null when the reply omits them.
        /// </summary>
        public byte[] ScanResultBlob { get; set; }
        public string DocumentData { get; set; }
        public bool IsCompletelyDone { get; set; }
        public bool DidCompleteIDScanWithoutMatchingOCRTemplate { get; set; }
        public byte[] PhotoIDBackCrop { get; set; }
        public byte[] PhotoIDFrontCrop { get; set; }
        public byte[] PhotoIDFaceCrop { get; set; }
        public byte[] PhotoIDPrimarySignatureCrop { get; set; }
        public byte[] PhotoIDSecondarySignatureCrop { get; set; }
        public byte[] ExtractedNFCImage { get; set; }
        public byte[] PhotoIDTamperingEvidenceFrontImage { get; set; }
        public byte[] PhotoIDTamperingEvidenceBackImage { get; set; }
        /// <summary>
        /// Typed as object, so any JSON shape passes through without a fixed schema.
        /// </summary>
        public object BarcodeData { get; set; }
        public object AutoExtractedOCRData { get; set; }
        public object UserConfirmedExtractedData { get; set; }
        /// <summary>
        /// Nullable, so a missing field stays null instead of becoming false or zero.
        /// </summary>
        public bool? DidCompleteIDScanWithUnexpectedMedia { get; set; }
        public int? IdScanAgeEstimateGroupV2EnumInt { get; set; }
        public int? IdScanAgeEstimateGroupEnumInt { get; set; }
        public string IdScanSessionId { get; set; }
        public int? IdScanAgeV2GroupEnumInt { get; set; }
        public int? PhotoIDNextStepEnumInt { get; set; }
        public bool? UnexpectedMediaEncounteredAtLeastOnce { get; set; }
        public bool? IdQualityIssueDetected { get; set; }
        public bool? ScannedIDPhotoFaceFoundWithMinimumQuality { get; set; }
        public bool? DidMatchIDScanToOCRTemplate { get; set; }
        public bool? IsReadyForUserConfirmation { get; set; }
        public bool? IsIDScanIncomplete { get; set; }
        /// <summary>
        /// Statuses kept as plain integers rather than enum types, so any numeric value the server
        /// sends still fits.
        /// </summary>
        public int? WatermarkAndHologramStatusEnumInt { get; set; }
        public int? TextOnDocumentStatusEnumInt { get; set; }
        public int? FaceOnDocumentStatusEnumInt { get; set; }
        public int? MrzStatusEnumInt { get; set; }
        public int? BarcodeStatusEnumInt { get; set; }
        public int? NfcAuthenticationStatusEnumInt { get; set; }
        public int? NfcStatusEnumInt { get; set; }
        public int? DigitalIDSpoofStatusEnumInt { get; set; }
        public int? FullIDStatusEnumInt { get; set; }

        /// <summary>
        /// Null when the reply carries no security checks.
        /// </summary>
        public FaceTecServerIdScanSecurityChecks IdScanSecurityChecks { get; set; }
    }
}
