/*
 * Three flags, one for each security check that the server reports on a face scan.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec;

public class FaceTecServerFaceScanSecurityChecks
{
    public bool AuditTrailVerificationCheckSucceeded { get; set; }
    public bool FaceScanLivenessCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
}
