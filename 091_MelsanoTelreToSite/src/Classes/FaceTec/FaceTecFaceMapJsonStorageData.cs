namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// The stored blob of a FaceTec face map: the face map and, when there is one, the audit trail
/// image it was captured with.
/// </summary>
public class FaceTecFaceMapJsonStorageData
{
    public byte[] FaceMap { get; set; }
    public byte[]? AuditTrailImage { get; set; }
}
