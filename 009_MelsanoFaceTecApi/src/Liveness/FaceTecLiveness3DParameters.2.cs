/*
 * Plain settable string fields describing one 3D liveness submission, with no validation; an
 * instance is nested inside FaceTecLiveness3DRequest.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecLiveness3DParameters
    {
        public string FaceScan { get; set; }
        public string AuditTrailImage { get; set; }
        public string LowQualityAuditTrailImage { get; set; }
        public string SessionId { get; set; }
    }
}
