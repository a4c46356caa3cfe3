/*
 * Adds the face as a FaceAnswer, which carries a format and a description alongside the bytes.
 */
using Melsano.Datavalid.Api.Validation.RequestFields;

namespace Melsano.Datavalid.Api.Validation 
{
    public class FaceValidationRequestV3 : BaseValidationRequest
    {
        public FaceAnswer BiometriaFace { get; set; }
    }
}
