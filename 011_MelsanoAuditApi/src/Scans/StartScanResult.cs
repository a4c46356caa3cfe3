/*
 * Start-scan result with a state string and challenge bytes.
 */
namespace Melsano.Audit.Api.Scans
{
    public class StartScanResult
    {
        public string? State { get; set; }

        public byte[]? Challenge { get; set; }
    }
}
