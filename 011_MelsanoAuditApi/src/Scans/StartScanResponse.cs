/*
 * Start-scan outcome: an optional StartScanFailures value plus a StartScanResult.
 */
namespace Melsano.Audit.Api.Scans
{
    public class StartScanResponse : FailableResponse<StartScanFailures, StartScanResult>
    {
    }
}
