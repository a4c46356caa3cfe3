/*
 * Server input for an ID-scan match: the ID-only request plus a face map and a minimum match
 * level.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server;

public class FaceTecServerMatch3d2dIdScanRequest : FaceTecIdScanOnlyRequest
{
    public byte[] FaceMap { get; set; }
    public int MinMatchLevel { get; set; }
}
