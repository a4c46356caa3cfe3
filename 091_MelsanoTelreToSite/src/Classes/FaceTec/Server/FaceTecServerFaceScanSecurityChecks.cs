/*
 * Three non-nullable pass/fail results for a face scan's audit trail, liveness and session token
 * checks.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerFaceScanSecurityChecks
    {
        public bool AuditTrailVerificationCheckSucceeded { get; set; }
        public bool FaceScanLivenessCheckSucceeded { get; set; }
        public bool SessionTokenCheckSucceeded { get; set; }
    }
}
