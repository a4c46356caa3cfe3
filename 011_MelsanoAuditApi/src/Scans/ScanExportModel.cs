/*
 * Carries only an export URL for a scan.
 */
namespace Melsano.Audit.Api.Scans
{
    public class ScanExportModel
    {
        public string? ExportUrl { get; set; }
    }
}
