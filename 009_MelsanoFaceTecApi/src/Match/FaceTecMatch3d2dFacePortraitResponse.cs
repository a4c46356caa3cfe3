/*
 * Result of matching an image against an enrollment: match level and image processing status.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class FaceTecMatch3d2dFacePortraitResponse : FaceTecBaseResponse
    {
        public int MatchLevel { get; set; }
        public ImageProcessingStatusEnumInt ImageProcessingStatusEnumInt { get; set; }
    }
}
