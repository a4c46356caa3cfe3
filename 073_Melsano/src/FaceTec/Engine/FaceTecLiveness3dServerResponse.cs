/*
 * Extends the liveness API response with server-only fields and serves as the reply type for
 * liveness, enrollment and 3D-3D match calls. It maps the engine response interfaces onto the base
 * properties explicitly and hides Data with its own storage type. Supress returns a copy that
 * keeps only outcome flags, the scan blob and the security checks, and takes session state from
 * the client headers when the server gave none.
 */
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Client;
using System;

namespace Melsano.FaceTec.Engine
{
    public class FaceTecLiveness3dServerResponse : FaceTecLiveness3dResponse,
        IFaceTecServerResponse<FaceTecLiveness3dServerStorageData>,
        ISupressableFaceTecServerResponse<FaceTecLiveness3dServerResponse>
    {
        #region These are required to implement the interfaces because they're hidenn based on all objects being inherited

        bool IFaceTecServerResponse.Success => base.Success;

        bool IFaceTecServerResponse.WasProcessed => base.WasProcessed;

        Guid? IFaceTecServerResponse.SessionId { get => base.SessionId; set => base.SessionId = value; }

        Guid? IFaceTecServerResponse.AttemptId { get => base.AttemptId; set => base.AttemptId = value; }

        string? IFaceTecServerResponse.SessionState { get => base.SessionState; set => base.SessionState = value; }

        #endregion

        public new FaceTecLiveness3dServerStorageData? Data { get; set; }

        public int? RetryScreenEnumInt { get; set; }

        public int? PlatformTypeEnumInt { get; set; }

        public int? AgeV2GroupEnumInt { get; set; }

        public int? AgeEstimateGroupEnumInt { get; set; }

        public int? AgeEstimateGroupV2EnumInt { get; set; }

        public bool? Error { get; set; }

        public FaceTecAdditionalSessionData? AdditionalSessionData { get; set; }

        public FaceTecServerInfo? ServerInfo { get; set; }

        /// <summary>
        /// Full success here is just Success, unlike the ID scan response, which checks
        /// IsCompletelyDone.
        /// </summary>
        public bool HasSucceededCompletely() => Success;

        /// <summary>
        /// Data and AdditionalSessionData are dropped, so face maps and audit images are not
        /// copied.
        /// </summary>
        public FaceTecLiveness3dServerResponse Supress(FaceTecApiHeaders? clientHeaders = default) => new()
        {
            Success = Success,
            WasProcessed = WasProcessed,

            ScanResultBlob = ScanResultBlob,
            FaceScanSecurityChecks = FaceScanSecurityChecks,

            SessionState = SessionState ?? clientHeaders?.SessionState,
        };
    }
}
