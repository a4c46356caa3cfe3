/*
 * Defines the stored records for two kinds of v9 FaceTec attempt, the ID scan and the 3D-3D match.
 * Both return version 1 from GetVersion, while the v10 liveness records return 10, so readers can
 * tell the generations apart. The ID scan record keeps raw blobs, crops and images as byte arrays.
 * It keeps OCR and barcode payloads as untyped objects. Many of its status codes are nullable
 * integers, where null means no value was set.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// Implements both the v9 attempt interface and the ID scan attempt interface, so it can be
    /// handled as either. GetVersion is not virtual here, so the Match3d2d subtype inherits version
    /// 1.
    /// </summary>
    public class FaceTecV9IdScanAttemptStorageData
        : Storage.IFaceTecV9AttemptStorageData, Storage.IFaceTecIdScanAttemptStorageData
    {
        public int GetVersion()
        {
            return 1;
        }

        public byte[] IdScan { get; set; }
        /// <summary>
        /// Success and WasProcessed are independent flags, so any combination of the two can be
        /// stored.
        /// </summary>
        public bool Success { get; set; }
        public bool WasProcessed { get; set; }
        /// <summary>
        /// Nullable Guids: null means no id was recorded, which is a different state from
        /// Guid.Empty.
        /// </summary>
        public Guid? SessionId { get; set; }
        public Guid? AttemptId { get; set; }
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
        /// These payloads are typed as object, so the compiler does not check their structure.
        /// Consumers must inspect them at run time.
        /// </summary>
        public object BarcodeData { get; set; }
        public object AutoExtractedOCRData { get; set; }
        public object UserConfirmedExtractedData { get; set; }

        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
        public FaceTecServerInfo ServerInfo { get; set; }

        /// <summary>
        /// The fields from here down are nullable, so a stored record shows whether each value was
        /// provided at all. The ...EnumInt fields hold enum values as raw integers.
        /// </summary>
        public bool? DidCompleteIDScanWithUnexpectedMedia { get; set; }
        public bool? Error { get; set; }
        public int? IdScanAgeEstimateGroupV2EnumInt { get; set; }
        public int? IdScanAgeEstimateGroupEnumInt { get; set; }
        public bool? IdQualityIssueDetected { get; set; }
        /// <summary>
        /// A string id, separate from the Guid SessionId above.
        /// </summary>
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
        public byte[] IdScanFrontImage { get; set; }
        public byte[] IdScanBackImage { get; set; }
        /// <summary>
        /// Holds pass or fail for the replay, session token and front and back audit trail checks
        /// of this ID scan.
        /// </summary>
        public Storage.FaceTecV9IdScanSecurityChecks IdScanSecurityChecks { get; set; }
    }

    /// <summary>
    /// A v9 face scan record plus the match level reached in a 3D-3D match.
    /// </summary>
    public class FaceTecV9Match3d3dAttemptStorageData
        : FaceTecV9FaceScanAttemptStorageData
    {
        /// <summary>
        /// Overrides the face scan record's GetVersion and returns 1, the same v9 version as the ID
        /// scan record.
        /// </summary>
        public override int GetVersion()
        {
            return 1;
        }

        /// <summary>
        /// An int, so it is 0 whenever it has not been assigned.
        /// </summary>
        public int MatchLevel { get; set; }
    }
}
