/*
 * Capture data for a 3D liveness check: a face scan and two audit trail images, all as strings.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class Liveness3dParameters
    {
        public string FaceScan { get; set; }
        public string AuditTrailImage { get; set; }
        public string LowQualityAuditTrailImage { get; set; }
    }
}
