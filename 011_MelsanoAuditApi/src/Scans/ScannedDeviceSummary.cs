/*
 * Links a known device summary to the device identifier as scanned, with a presence flag and a
 * count.
 */
using Melsano.Audit.Api.Devices;

namespace Melsano.Audit.Api.Scans
{
    public class ScannedDeviceSummary
    {
        public DeviceSummary? Device { get; set; }
        public string? OriginalDeviceId { get; set; }
        public bool Present { get; set; }
        public int Count { get; set; }
    }
}
