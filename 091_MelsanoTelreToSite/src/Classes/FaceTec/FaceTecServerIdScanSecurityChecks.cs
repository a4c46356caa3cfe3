/*
 * Outcome of the server's security checks on an ID scan; each flag is nullable, so null means no
 * result is set, distinct from a failed check.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecServerIdScanSecurityChecks
    {
        public bool? SessionTokenCheckSucceeded { get; set; }
        public bool? FrontAuditTrailVerificationCheckSucceeded { get; set; }
        public bool? BackAuditTrailVerificationCheckSucceeded { get; set; }
    }
}
