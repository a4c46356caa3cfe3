/*
 * Holds everything stored for one ID-scan attempt. That covers processing flags, session and
 * attempt ids, cropped and full document images as raw bytes, extracted document, barcode and OCR
 * data, and many nullable status and result fields. Most members share names and types with
 * FaceTecServerIdScanBaseResponse; this class adds the processing flags, ids, error flag, full
 * front and back images, session data and server info.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Newtonsoft.Json;
using System;
using System.IO.Compression;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecIdScanAttemptStorageData : Melsano.TelreTo.Site.Classes.FaceTec.Storage.IFaceTecAttemptStorageData, IVersionedJsonStorageData
    {
        /// <summary>
        /// Not virtual, so the subclasses report this same version 1 unless they hide the method.
        /// </summary>
        public int GetVersion() => 1;

        /// <summary>
        /// The ID card photo, cropped to the edges of the ID card.
        /// </summary>
        public byte[] IdScan { get; set; }
        /// <summary>
        /// Whether the face scan was successfully processed (even if the liveness check failed).
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Whether the face scan was eventually processed: this field is set to true right before processing starts, and then the <see cref="Success"/> field
        /// indicates whether the processing succeeded or not. (this guarantees that isn't processed twice).
        /// </summary>
        public bool WasProcessed { get; set; }

        /// <summary>
        /// Nullable, so a record can exist without a session or attempt id.
        /// </summary>
        public Guid? SessionId { get; set; }
        public Guid? AttemptId { get; set; }
        /// <summary>
        /// Held as raw bytes; nothing in this class reads its contents.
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
        /// Typed as object, so any JSON value is kept without a fixed schema; Json.NET returns such
        /// values as JObject, JArray or primitives after deserialization.
        /// </summary>
        public object BarcodeData { get; set; }
        public object AutoExtractedOCRData { get; set; }
        public object UserConfirmedExtractedData { get; set; }
        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
        public bool? DidCompleteIDScanWithUnexpectedMedia { get; set; }
        /// <summary>
        /// Nullable, so an unset error state stays null and is not read as false.
        /// </summary>
        public bool? Error { get; set; }
        /// <summary>
        /// Enum values held as plain integers, null when absent; any number fits, and this class
        /// gives no meaning to the values.
        /// </summary>
        public int? IdScanAgeEstimateGroupV2EnumInt { get; set; }
        public int? IdScanAgeEstimateGroupEnumInt { get; set; }
        public bool? IdQualityIssueDetected { get; set; }
        public string IdScanSessionId { get; set; }
        public int? IdScanAgeV2GroupEnumInt { get; set; }
        public int? PhotoIDNextStepEnumInt { get; set; }
        public bool? UnexpectedMediaEncounteredAtLeastOnce { get; set; }
        public bool? ScannedIDPhotoFaceFoundWithMinimumQuality { get; set; }
        public bool? DidMatchIDScanToOCRTemplate { get; set; }
        public bool? IsReadyForUserConfirmation { get; set; }
        public bool? IsIDScanIncomplete { get; set; }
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
        /// Full front and back images, separate from the cropped PhotoID fields above.
        /// </summary>
        public byte[] IdScanFrontImage { get; set; }

        public byte[] IdScanBackImage { get; set; }

        /// <summary>
        /// Reference type, so it is null when no security checks were recorded.
        /// </summary>
        public FaceTecIdScanSecurityChecks IdScanSecurityChecks { get; set; }
        public FaceTecServerInfo ServerInfo { get; set; }
    }
}
