/*
 * Records whether each v9 ID scan security check passed: replay, session token, and front and back
 * audit trail verification.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage;

public class FaceTecV9IdScanSecurityChecks
{
    public bool ReplayCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
    public bool FrontAuditTrailVerificationCheckSucceeded { get; set; }
    public bool BackAuditTrailVerificationCheckSucceeded { get; set; }
}
