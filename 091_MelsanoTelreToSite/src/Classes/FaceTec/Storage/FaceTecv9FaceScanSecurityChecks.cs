/*
 * Records whether each v9 face scan security check passed: audit trail verification, liveness,
 * replay and session token.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public class FaceTecv9FaceScanSecurityChecks
    {
        public bool AuditTrailVerificationCheckSucceeded { get; set; }
        public bool FaceScanLivenessCheckSucceeded { get; set; }
        public bool ReplayCheckSucceeded { get; set; }
        public bool SessionTokenCheckSucceeded { get; set; }
    }
}
