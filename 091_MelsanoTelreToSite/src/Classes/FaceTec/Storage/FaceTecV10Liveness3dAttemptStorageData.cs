/*
 * Stored records for v10 3D liveness attempts and for v10 liveness plus 3D-3D match attempts. Both
 * return version 10 from GetVersion, and the match record adds only a match level.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.FaceTec.Engine;
using MongoDB.Bson;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage;

public class FaceTecV10Liveness3dAttemptStorageData
    : IFaceTecV10AttemptStorageData, IFaceTecLiveness3dAttemptStorageData
{
    public virtual int GetVersion()
    {
        return 10;
    }

    /// <summary>
    /// Nullable, so a record can hold no liveness status at all, separate from any status value.
    /// </summary>
    public FaceTecV10LivenessStatus? LivenessStatus { get; set; }
    public bool Success { get; set; }
    public bool IsHistoryResult { get; set; }

    public byte[]? FaceMap { get; set; }
    public byte[]? AuditTrailImage { get; set; }
    /// <summary>
    /// AuditTrailImageSequence matches the field in the v10 history result. AuditTrailImage and
    /// OfficialIDPhotoImage match the live liveness result. All image fields are nullable, so a
    /// record keeps only what its source supplied.
    /// </summary>
    public byte[]? AuditTrailImageSequence { get; set; }
    public byte[]? OfficialIDPhotoImage { get; set; }

    public FaceTecV10SessionMetadata SessionMetadata { get; set; }
    public string? SessionExtraFlags { get; set; }
    public FaceTecServerInfo ServerInfo { get; set; }
}

/// <summary>
/// Storage data for the v10 Liveness + Match3D3D attempt. It is a v10 Liveness 3D
/// attempt that additionally carries a MatchLevel.
/// </summary>
public class FaceTecV10Liveness3dMatch3d3dAttemptStorageData
    : FaceTecV10Liveness3dAttemptStorageData
{
    public override int GetVersion()
    {
        return 10;
    }

    /// <summary>
    /// An int, so it is 0 whenever it has not been assigned.
    /// </summary>
    public int MatchLevel { get; set; }
}
