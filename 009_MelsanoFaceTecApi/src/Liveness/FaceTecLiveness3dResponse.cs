/*
 * The liveness response adds a scan result blob, held as a string instead of the byte array used
 * by the ID-scan response, and four security check flags.
 */
namespace Melsano.FaceTec.Api.Liveness;

public class FaceTecLiveness3dResponse : FaceTecAttemptResponse
{
    public string? ScanResultBlob { get; set; }
    public FaceTecFaceScanSecurityChecks? FaceScanSecurityChecks { get; set; }
}

public class FaceTecFaceScanSecurityChecks
{
    public bool AuditTrailVerificationCheckSucceeded { get; set; }
    public bool FaceScanLivenessCheckSucceeded { get; set; }
    public bool ReplayCheckSucceeded { get; set; }
    public bool SessionTokenCheckSucceeded { get; set; }
}
