/*
 * Nullable pass/fail results of an ID scan's session token and front and back audit-trail checks.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerIdScanSecurityChecks
    {
        public bool? SessionTokenCheckSucceeded { get; set; }
        public bool? FrontAuditTrailVerificationCheckSucceeded { get; set; }
        public bool? BackAuditTrailVerificationCheckSucceeded { get; set; }
    }
}
