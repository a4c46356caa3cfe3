/*
 * Liveness result that adds a string scan result blob and face-scan security checks to the attempt
 * response.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

public class FaceTecLiveness3dResponse : FaceTecAttemptResponse
{
    public string ScanResultBlob { get; set; }
    public FaceTecFaceScanSecurityChecks FaceScanSecurityChecks { get; set; }
}
