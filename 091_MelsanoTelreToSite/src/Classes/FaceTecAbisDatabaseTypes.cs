/*
 * Names face database kinds by matching mode, each tagged with a short Code such as S3D3D.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecAbisDatabaseTypes
    {
        [Code("S3D3D")]
        Subject3d3dFaceDb = 1,
        [Code("S3D2D")]
        Subject3d2dFaceDb = 2,
        [Code("S2D2D")]
        Subject2d2dFaceDb = 3
    }
}
