/*
 * Result of a 2D liveness check. It adds a likely-real-person flag, a raw status enum integer and
 * an optional message to the base FaceTec response.
 */
using Melsano.FaceTec.Api;
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness
{
    public class FaceTecLiveness2dResponse
        : FaceTecBaseResponse
    {
        public bool IsLikelyRealPerson { get; set; }
        public int Liveness2DStatusEnumInt { get; set; }
        public string? Liveness2DStatusMessage { get; set; }
    }
}
