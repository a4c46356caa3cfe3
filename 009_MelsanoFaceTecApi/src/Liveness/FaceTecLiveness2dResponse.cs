/*
 * Result of a 2D liveness check: a real-person flag plus a numeric status code and message.
 */
using System;

namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecLiveness2dResponse : FaceTecBaseResponse
    {
        public Boolean IsLikelyRealPerson { get; set; }
        public int Liveness2DStatusEnumInt { get; set; }
        public String Liveness2DStatusMessage { get; set; }
    }
}
