/*
 * Result of a 3D liveness check: a success flag, a scan result blob string, and face scan security
 * check details.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecLiveness3DResponse
    {
        public bool Success { get; set; }
        public string ScanResultBlob { get; set; }
        public FaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
    }
}
