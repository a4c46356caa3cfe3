/*
 * Failable face matching outcome whose result holds a float similarity and an integer match level.
 */
namespace Melsano.TelreTo.Api.Bio.Faces
{
    public class FaceMatchingResponse : FailableResponse<FaceMatchingFailures, FaceMatchingResult>
    {

    }

    public class FaceMatchingResult
    {
        public float Similarity { get; set; }
        public int MatchLevel { get; set; }
    }
}
