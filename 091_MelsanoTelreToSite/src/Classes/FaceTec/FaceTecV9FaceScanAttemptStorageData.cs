using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// The stored record of a FaceTec V9 face scan (3D liveness) attempt, also the form legacy raw
    /// server replies are migrated to. V9 replies carry no history, so IsHistoryResult stays false
    /// and there is no image sequence.
    /// </summary>
    public class FaceTecV9FaceScanAttemptStorageData
        : IFaceTecV9AttemptStorageData, IFaceTecLiveness3dAttemptStorageData
    {
        public virtual int GetVersion()
        {
            return 1;
        }

        public bool Success { get; set; }
        public bool WasProcessed { get; set; }
        public bool? Error { get; set; }

        public byte[] FaceScan { get; set; }
        public byte[] FaceMap { get; set; }
        public byte[] AuditTrailImage { get; set; }
        public byte[] LowQualityAuditTrailImage { get; set; }
        public bool IsHistoryResult { get; set; }
        public byte[] AuditTrailImageSequence { get; set; }
        public FaceTecv9FaceScanSecurityChecks FaceScanSecurityChecks { get; set; }

        public FaceTecServerInfo ServerInfo { get; set; }
        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
    }
}
