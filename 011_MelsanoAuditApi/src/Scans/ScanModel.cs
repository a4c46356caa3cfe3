/*
 * Scan summary extended with its full data and an export URL.
 */
namespace Melsano.Audit.Api.Scans
{
    public class ScanModel : ScanSummary
    {
        public ScanData? Data { get; set; }
        public string? ExportUrl { get; set; }
    }
}
