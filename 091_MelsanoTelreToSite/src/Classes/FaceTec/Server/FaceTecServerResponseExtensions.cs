/*
 * Converts server security-check objects into their API counterparts. Both methods copy three
 * flags from the server object and set each copied flag to false when that object is null. The
 * replay result always comes from the caller's argument, not from the server object.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using FaceTecIdScanSecurityChecks = Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan.FaceTecIdScanSecurityChecks;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server;

public static class FaceTecServerResponseExtensions
{
    /// <summary>
    /// For example, origin null with replayCheckSuccess true yields false for audit trail, liveness
    /// and session token, and true for ReplayCheckSucceeded.
    /// </summary>
    public static FaceTecFaceScanSecurityChecks ToFaceScanSecurityChecks(
        this FaceTecServerFaceScanSecurityChecks origin,
        bool replayCheckSuccess
    ) =>
        new()
        {
            AuditTrailVerificationCheckSucceeded = origin?.AuditTrailVerificationCheckSucceeded ?? false,
            FaceScanLivenessCheckSucceeded = origin?.FaceScanLivenessCheckSucceeded ?? false,
            SessionTokenCheckSucceeded = origin?.SessionTokenCheckSucceeded ?? false,
            ReplayCheckSucceeded = replayCheckSuccess
        };
    
    /// <summary>
    /// Follows the same pattern for ID scans: the front and back audit-trail flags and the session
    /// token flag map one to one from the server object.
    /// </summary>
    public static FaceTecIdScanSecurityChecks ToIdScanSecurityChecks(
        this FaceTecServerIdScanSecurityChecks origin,
        bool replayCheckSuccess
    ) =>
        new()
        {
            BackAuditTrailVerificationCheckSucceeded = origin?.BackAuditTrailVerificationCheckSucceeded ?? false,
            FrontAuditTrailVerificationCheckSucceeded = origin?.FrontAuditTrailVerificationCheckSucceeded ?? false,
            SessionTokenCheckSucceeded = origin?.SessionTokenCheckSucceeded ?? false,
            ReplayCheckSucceeded = replayCheckSuccess
        };
}
