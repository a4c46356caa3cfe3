/*
 * Request that finishes a scan, with a required State string, the collected ScanData, and an
 * optional challenge signature.
 */
using Melsano.Audit.Api.Scans.Datas;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Scans
{
    public class CompleteScanRequest
    {
        [Required]
        public string? State { get; set; }

        [Required]
        public ScanData? Scan { get; set; }

        public byte[]? ChallengeSignature { get; set; }
    }
}
