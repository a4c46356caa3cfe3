/*
 * Four pass/fail flags for an ID scan, filled by ToIdScanSecurityChecks; three of them default to
 * false when the server checks are null.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

public class FaceTecIdScanSecurityChecks
{
    public bool ReplayCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
    public bool FrontAuditTrailVerificationCheckSucceeded { get; set; }
    public bool BackAuditTrailVerificationCheckSucceeded { get; set; }
}
