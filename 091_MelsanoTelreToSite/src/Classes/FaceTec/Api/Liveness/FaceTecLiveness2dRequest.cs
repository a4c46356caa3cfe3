/*
 * Input for a 2D liveness check: one required image, given as bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

public class FaceTecLiveness2dRequest
{
    [Required]
    public byte[] Image { get; set; }
}
