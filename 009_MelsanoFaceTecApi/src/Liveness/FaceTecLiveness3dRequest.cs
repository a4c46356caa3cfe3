/*
 * Request for a 3D liveness check, carrying a face scan and two audit trail images, all marked
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.FaceTec.Api.Liveness;

public class FaceTecLiveness3dRequest
{
    [Required]
    public byte[]? FaceScan { get; set; }
   
    [Required]
    public byte[]? AuditTrailImage { get; set; }

    [Required]
    public byte[]? LowQualityAuditTrailImage { get; set; }
}
