/*
 * Extends the ID scan API response with the extra fields the server returns and exposes it through
 * the engine's response interfaces. The interface members are implemented explicitly and read and
 * write the base class properties. Data is redeclared with new so it holds the server storage
 * shape. Supress builds a reduced copy that keeps only outcome flags, the scan blob, document data
 * and crops, and falls back to the client's session state.
 */
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Client;
using System;

namespace Melsano.FaceTec.Engine
{
    /// <summary>
    /// Outcome of each security check on the ID scan; each flag is null when the server omits it.
    /// </summary>
    public class IdScanSecurityChecks
    {
        public bool? ReplayCheckSucceeded { get; set; }

        public bool? SessionTokenCheckSucceeded { get; set; }

        public bool? FrontAuditTrailVerificationCheckSucceeded { get; set; }

        public bool? BackAuditTrailVerificationCheckSucceeded { get; set; }
    }

    public class FaceTecIdScanServerResponse : FaceTecIdScanExtendedResponse,
        IFaceTecServerResponse<FaceTecIdScanStorageData>,
        ISupressableFaceTecServerResponse<FaceTecIdScanServerResponse>
    {
        #region These are required to implement the interfaces because they're hidenn based on all objects being inherited

        /// <summary>
        /// These explicit implementations route interface access to the base properties, so code
        /// that holds IFaceTecServerResponse sees the same values as the API response.
        /// </summary>
        bool IFaceTecServerResponse.Success => base.Success;

        bool IFaceTecServerResponse.WasProcessed => base.WasProcessed;

        Guid? IFaceTecServerResponse.SessionId { get => base.SessionId; set => base.SessionId = value; }

        Guid? IFaceTecServerResponse.AttemptId { get => base.AttemptId; set => base.AttemptId = value; }

        string? IFaceTecServerResponse.SessionState { get => base.SessionState; set => base.SessionState = value; }

        #endregion

        /// <summary>
        /// This hides the base Data, so code that sees the object as its base type reads the base
        /// member, not this one.
        /// </summary>
        public new FaceTecIdScanStorageData? Data { get; set; }

        public IdScanSecurityChecks? IdScanSecurityChecks { get; set; }

        public FaceTecAdditionalSessionData? AdditionalSessionData { get; set; }

        public FaceTecServerInfo? ServerInfo { get; set; }

        public bool? DidCompleteIDScanWithUnexpectedMedia { get; set; }

        public bool? Error { get; set; }

        public int? IdScanAgeEstimateGroupV2EnumInt { get; set; }

        public int? IdScanAgeEstimateGroupEnumInt { get; set; }

        public string? IdScanSessionId { get; set; }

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
        /// Uses IsCompletelyDone rather than Success, unlike the liveness response.
        /// </summary>
        public bool HasSucceededCompletely() => IsCompletelyDone;

        /// <summary>
        /// The server's session state wins, and the client header's value is used only when it is
        /// null. Fields left out, such as Data, ServerInfo and the status ints, come back null.
        /// </summary>
        public FaceTecIdScanServerResponse Supress(FaceTecApiHeaders? clientHeaders = default) => new()
        {
            Success = Success,
            WasProcessed = WasProcessed,

            DidCompleteIDScanWithoutMatchingOCRTemplate = DidCompleteIDScanWithoutMatchingOCRTemplate,
            ScanResultBlob = ScanResultBlob,
            DocumentData = DocumentData,
            IsCompletelyDone = IsCompletelyDone,
            PhotoIDBackCrop = PhotoIDBackCrop,
            PhotoIDFaceCrop = PhotoIDFaceCrop,
            PhotoIDFrontCrop = PhotoIDFrontCrop,

            SessionState = SessionState ?? clientHeaders?.SessionState,
        };
    }
}
