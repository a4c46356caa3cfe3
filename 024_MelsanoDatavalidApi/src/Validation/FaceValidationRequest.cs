/*
 * Adds the face image as raw bytes to the shared request fields.
 */
namespace Melsano.Datavalid.Api.Validation
{
    public class FaceValidationRequest : BaseValidationRequest
    {
        public byte[] BiometriaFace { get; set; }
    }
}
