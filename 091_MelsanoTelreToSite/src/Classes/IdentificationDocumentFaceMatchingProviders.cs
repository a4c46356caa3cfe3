/*
 * Providers for matching a face to an identification document: two FaceTec match modes and a
 * FortFace back office document check, each with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum IdentificationDocumentFaceMatchingProviders
    {
        [Code("FT_M2D2D")]
        FaceTecMatch2d2d = 1,
        [Code("FT_M3D2D")]
        FaceTecMatch3d2d = 2,
        [Code("FF_BOFD")]
        FortFaceBackofficeDocument = 3,
    }
}
