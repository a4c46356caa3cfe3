/*
 * Four pass/fail flags for a face scan, built by ToFaceScanSecurityChecks from the server checks
 * plus a replay result supplied separately.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

public class FaceTecFaceScanSecurityChecks
{
    public bool AuditTrailVerificationCheckSucceeded { get; set; }
    public bool FaceScanLivenessCheckSucceeded { get; set; }
    public bool ReplayCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
}
