/*
 * V3 counterpart: a FaceAnswer face plus BiometriaDigitalV3 fingerprints over the same shared base
 * fields.
 */
using System.Collections.Generic;
using Melsano.Datavalid.Api.Validation.RequestFields;

namespace Melsano.Datavalid.Api.Validation
{
    public class ValidationRequestV3 : FaceValidationRequestV3
    {
        public List<BiometriaDigitalV3> Digitais { get; set; }
    }
}
