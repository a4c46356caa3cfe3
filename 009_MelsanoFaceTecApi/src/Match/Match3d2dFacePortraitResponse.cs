/*
 * Portrait match result: the integer match level and one image processing status.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class Match3d2dFacePortraitResponse : FaceTecBaseResponse
    {
        public int MatchLevel { get; set; }
        public ImageProcessingStatusEnumInt ImageProcessingStatusEnumInt { get; set; }
    }
}
