/*
 * Holds the stored result of one face-scan attempt: success and processing flags, and the scan,
 * face map and audit images as raw bytes. It also carries the security-check, server-info and
 * session details.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecFaceScanAttemptStorageData : Melsano.TelreTo.Site.Classes.FaceTec.Storage.IFaceTecAttemptStorageData, IVersionedJsonStorageData
    {
        /// <summary>
        /// Version 2 of the stored layout; virtual so the 3D-3D match data can report its own
        /// version.
        /// </summary>
        public virtual int GetVersion() => 2;
        public bool Success { get; set; }
        public bool WasProcessed { get; set; }
        public bool? Error { get; set; }

        public byte[] FaceScan { get; set; }
        public byte[] FaceMap { get; set; }
        public byte[] AuditTrailImage { get; set; }
        public byte[] LowQualityAuditTrailImage { get; set; }
        public FaceTecFaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
        public FaceTecServerInfo ServerInfo { get; set; }
        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
    }
}
