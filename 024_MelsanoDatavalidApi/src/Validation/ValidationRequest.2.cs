/*
 * Combines the face bytes and a fingerprint list with the shared fields of BaseValidationRequest.
 */
using System.Collections.Generic;

using Melsano.Datavalid.Api.Validation.RequestFields;

namespace Melsano.Datavalid.Api.Validation
{
    public class ValidationRequest : FaceValidationRequest
    {
        public List<BiometriaDigital> Digitais { get; set; }
    }
}
