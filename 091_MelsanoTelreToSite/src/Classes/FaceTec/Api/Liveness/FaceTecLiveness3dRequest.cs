/*
 * Base input for 3D face operations with three required byte arrays. The enrollment request, the
 * 3D-3D match request and the server match request all inherit it.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

public class FaceTecLiveness3dRequest
{
    [Required]
    public byte[] FaceScan { get; set; }
    
    [Required]
    public byte[] AuditTrailImage { get; set; }
    
    [Required]
    public byte[] LowQualityAuditTrailImage { get; set; }
}
