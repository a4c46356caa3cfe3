/*
 * Pairs a face with a document; MinMatchLevel is nullable and an integer, like
 * FaceMatchingResult.MatchLevel.
 */
namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments
{
    public class IdentificationDocumentFaceMatchingRequest
    {
        public FaceImageReference Face { get; set; }
        public IdentificationDocumentReference Document { get; set; }
        public int? MinMatchLevel { get; set; }
    }
}
