/*
 * Liveness result holding a scan result blob and a FaceScanSecurityChecks value.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class Liveness3dResponse : FaceTecBaseResponse
    {
        public string ScanResultBlob { get; set; }
        public FaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
    }
}
