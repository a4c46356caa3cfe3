/*
 * Holds one server reply to a 3D liveness check and exposes it through IFaceTecServerResponse. It
 * carries the overall outcome flags, the per-check security results, the session and server
 * details, and the match data.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.ClientAppApi.ServerApi.FaceTec;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec;

public class FaceTecServerLiveness3dResponse : IFaceTecServerResponse
{
    public bool Success { get; set; }
    public bool WasProcessed { get; set; }
    public string? ScanResultBlob { get; set; }
    public FaceTecServerFaceScanSecurityChecks? FaceScanSecurityChecks { get; set; }
    public FaceTecAdditionalSessionData? AdditionalSessionData { get; set; }
    public FaceTecServerInfo? ServerInfo { get; set; }
    /// <summary>
    /// Nullable, so a reply that leaves this field out stays null rather than false.
    /// </summary>
    public bool? Error { get; set; }
    public int? PlatformTypeEnumInt { get; set; }
    /// <summary>
    /// Newtonsoft.Json reads and writes byte arrays as base64 strings.
    /// </summary>
    public byte[]? FaceMap { get; set; }
    public int? MatchLevel { get; set; }
    public ImageProcessingStatusEnumInt? ImageProcessingStatusEnumInt { get; set; }
}
