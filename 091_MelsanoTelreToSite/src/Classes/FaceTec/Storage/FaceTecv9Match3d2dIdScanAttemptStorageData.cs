/*
 * Extends the v9 ID scan record with the 3D-2D match level, an optional FaceMap age group and an
 * optional NFC-to-FaceMap match level. It inherits version 1 from the base GetVersion.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public class FaceTecv9Match3d2dIdScanAttemptStorageData
        : FaceTecV9IdScanAttemptStorageData
    {
        public int MatchLevel { get; set; }
        public int? FaceMapAgeV2GroupEnumInt { get; set; }
        public int? MatchLevelNFCToFaceMap { get; set; }
    }
}
