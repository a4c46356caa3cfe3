/*
 * Result of matching a FaceMap to a 2D portrait: the match level reached and the image processing
 * status.
 */
using Melsano.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match
{
    public class FaceTecMatch3d2dFacePortraitResponse
        : FaceTecBaseResponse
    {
        public int MatchLevel { get; set; }
        public ImageProcessingStatusEnumInt ImageProcessingStatusEnumInt { get; set; }
    }
}
