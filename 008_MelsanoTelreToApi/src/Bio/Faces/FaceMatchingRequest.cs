/*
 * References the two face images to compare with each other.
 */
namespace Melsano.TelreTo.Api.Bio.Faces
{
    public class FaceMatchingRequest
    {
        public FaceImageReference Face1 { get; set; }
        public FaceImageReference Face2 { get; set; }
    }
}
