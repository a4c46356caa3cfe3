/*
 * Holds four separate pass/fail flags for a face scan's audit-trail, liveness, replay and
 * session-token checks.
 */
namespace Melsano.FaceTec.Api.Liveness {
    public class FaceScanSecurityChecks {
        public bool AuditTrailVerificationCheckSucceeded { get; set; }

        public bool FaceScanLivenessCheckSucceeded { get; set; }

        public bool ReplayCheckSucceeded { get; set; }

        public bool SessionTokenCheckSucceeded { get; set; }
    }
}
