/*
 * Uploads diagnostic bytes with a code; Required checks only for null, so an empty array is
 * accepted.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.MobileDiagnostics
{
    public class MobileDiagnosticData
    {
        [Required]
        public byte[] DiagnosticData { get; set; }

        [Required]
        public string Code { get; set; }
    }
}
