/*
 * Scan start input: a required app version, an optional inventory key of up to 100 characters, and
 * optional certificate bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Scans
{
    public class StartScanRequest
    {
        [Required]
        public string? AppVersion { get; set; }

        [MaxLength(100)]
        public string? InventoryKey { get; set; }

        public byte[]? Certificate { get; set; }
    }
}
