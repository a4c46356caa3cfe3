/*
 * Reads the legacy FaceTec 3D liveness server response, where the FaceMap and audit trail images
 * arrive as Base64 strings. Update converts it into the current v9 face scan storage record.
 * Update copies the flags, error and server metadata as they are and decodes each Base64 image
 * into bytes.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Legacy
{
    public class LegacyFaceTecLiveness3dServerResponse
    {
        public bool Success { get; set; }
        public bool WasProcessed { get; set; }
        public string? SessionState { get; set; }
        public System.Guid? SessionId { get; set; }
        public System.Guid? AttemptId { get; set; }
        /// <summary>
        /// A string here. Update does not carry it, SessionState, SessionId or AttemptId into the
        /// record it builds.
        /// </summary>
        public string? ScanResultBlob { get; set; }
        public FaceTecv9FaceScanSecurityChecks? FaceScanSecurityChecks { get; set; }
        public LegacyFaceTecLiveness3dServerStorageData? Data { get; set; }

        /// <summary>
        /// These enum integers and the age group fields below are also left out of the Update
        /// result.
        /// </summary>
        public int? RetryScreenEnumInt { get; set; }
        public int? PlatformTypeEnumInt { get; set; }
        
        public int? AgeV2GroupEnumInt { get; set; }
        public int? AgeEstimateGroupEnumInt { get; set; }
        public int? AgeEstimateGroupV2EnumInt { get; set; }
        public bool? Error { get; set; }

        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
        public FaceTecServerInfo ServerInfo { get; set; }

        /// <summary>
        /// Builds a new storage record. FaceMap, AuditTrailImage and LowQualityAuditTrailImage each
        /// become null if Data is null or the string is null or empty; otherwise the string is
        /// Base64-decoded, so "AQI=" becomes the bytes 1 and 2. FaceScan is always null. A string
        /// that is not valid Base64 makes Convert.FromBase64String throw FormatException, and the
        /// whole call fails.
        /// </summary>
        public FaceTecV9FaceScanAttemptStorageData Update()
        {
            // Data?. covers a missing Data object. The Length test after || only runs once both
            // Data and the field are known to be non-null, so it cannot hit a null reference.
            return new()
            {
                AdditionalSessionData = AdditionalSessionData,
                ServerInfo = ServerInfo,
                Error = Error,

                AuditTrailImage = Data?.AuditTrailImage == null || Data.AuditTrailImage.Length == 0 ? null :
                    System.Convert.FromBase64String(Data.AuditTrailImage),
                FaceMap = Data?.FaceMap == null || Data.FaceMap.Length == 0 ? null :
                    System.Convert.FromBase64String(Data.FaceMap),
                FaceScan = null,
                FaceScanSecurityChecks = FaceScanSecurityChecks,
                LowQualityAuditTrailImage = Data?.LowQualityAuditTrailImage == null || Data.LowQualityAuditTrailImage.Length == 0 ? null :
                    System.Convert.FromBase64String(Data.LowQualityAuditTrailImage),
                Success = Success,
                WasProcessed = WasProcessed
            };
        }
    }
}
