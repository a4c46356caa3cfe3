/*
 * Types of FaceTec session, each with a Code string; numbering starts at 0, so Liveness3d is also
 * the default value of an unset field.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecSessionTypes
    {
        [Code("LVNS3D")]
        Liveness3d = 0,
        [Code("IDSCNL")]
        IdScanOnly = 1,
        [Code("ENRL3D")]
        Liveness3dEnrollment = 2,
        [Code("LV3D2D")]
        Liveness3dMatch2d = 3,
        [Code("MT3D3D")]
        Liveness3dMatch3d = 4,
        [Code("MT3DID")]
        IdScanMatch3d2d = 5,
    }
}
