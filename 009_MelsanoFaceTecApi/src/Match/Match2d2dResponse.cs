/*
 * Two-image match result: a processing status for each of Image0 and Image1, plus the match level
 * reached as an integer.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class Match2d2dResponse : FaceTecBaseResponse
    {
        public ImageProcessingStatusEnumInt Image0ProcessingStatusEnumInt { get; set; }
        public ImageProcessingStatusEnumInt Image1ProcessingStatusEnumInt { get; set; }
        public int MatchLevel { get; set; }
    }
}
