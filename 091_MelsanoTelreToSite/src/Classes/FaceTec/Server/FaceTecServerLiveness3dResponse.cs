/*
 * Server-side liveness result with the raw face map bytes and an optional platform type, match
 * level and image processing status. Its security checks use the server type, which
 * ToFaceScanSecurityChecks converts to the API type.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server;

public class FaceTecServerLiveness3dResponse : BaseFaceTecServerResponse
{
    public string ScanResultBlob { get; set; }
    public FaceTecServerFaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
    public int? PlatformTypeEnumInt { get; set; }
    public byte[] FaceMap { get; set; }
    public int? MatchLevel { get; set; }
    public ImageProcessingStatusEnumInt? ImageProcessingStatusEnumInt { get; set; }
}
