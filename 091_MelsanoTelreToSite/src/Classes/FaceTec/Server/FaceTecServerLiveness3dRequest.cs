/*
 * Extends the liveness request with an optional 3D-to-2D match flag, image bytes and a minimum
 * match level.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerLiveness3dRequest : FaceTecLiveness3dRequest
    {
        public bool? Match3d2d { get; set; }
        public byte[] Image { get; set; }
        public int? MinMatchLevel { get; set; }
    }
}
