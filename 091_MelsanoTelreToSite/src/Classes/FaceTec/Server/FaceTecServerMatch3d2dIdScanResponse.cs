/*
 * Server 3D-to-2D ID-scan result with the match level, plus an optional face-map age group and an
 * optional NFC-to-face-map match level.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server;

public class FaceTecServerMatch3d2dIdScanResponse : FaceTecServerIdScanBaseResponse
{
    public int MatchLevel { get; set; }
    public int? FaceMapAgeV2GroupEnumInt { get; set; }
    public int? MatchLevelNFCToFaceMap { get; set; }
}
