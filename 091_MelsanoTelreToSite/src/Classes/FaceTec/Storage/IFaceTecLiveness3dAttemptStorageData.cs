/*
 * Stored data of a 3D liveness attempt: the face map and audit trail images as bytes, plus a
 * history flag.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public interface IFaceTecLiveness3dAttemptStorageData
    {
        byte[] FaceMap { get; set; }
        byte[] AuditTrailImage { get; set; }
        bool IsHistoryResult { get; set; }
        byte[] AuditTrailImageSequence { get; set; }
    }
}
