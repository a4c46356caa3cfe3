/*
 * Server input for a 3D-to-3D match: the liveness scan data plus face map bytes.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server;

public class FaceTecServerMatch3d3dRequest : FaceTecLiveness3dRequest
{
    public byte[] FaceMap { get; set; }
}
