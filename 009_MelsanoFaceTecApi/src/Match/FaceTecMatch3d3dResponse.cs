/*
 * 3D liveness response extended with a match level.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Match
{
    public class FaceTecMatch3d3dResponse : FaceTecLiveness3dResponse
    {
        public int MatchLevel { get; set; }
    }
}
