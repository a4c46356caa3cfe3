/*
 * Base ID-scan request holding the scan bytes and a confirmation-skip flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.FaceTec.Api.IdScan;

public class FaceTecIdScanBaseRequest
{
    /// <summary>
    /// RequiredAttribute rejects only null here, so an empty array still passes validation.
    /// </summary>
    [Required]
    public byte[] IdScan { get; set; }
    public bool SkipUserConfirmation { get; set; } = false;
}
