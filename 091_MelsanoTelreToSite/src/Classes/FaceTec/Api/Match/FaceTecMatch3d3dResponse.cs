/*
 * Liveness response extended with an integer match level for a 3D-to-3D comparison.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

public class FaceTecMatch3d3dResponse : FaceTecLiveness3dResponse
{
    public int MatchLevel { get; set; }
}
