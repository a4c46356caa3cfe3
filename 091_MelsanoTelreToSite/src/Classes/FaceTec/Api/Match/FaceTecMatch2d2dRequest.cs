/*
 * Input for matching two face images against each other, together with a minimum match level.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

public class FaceTecMatch2d2dRequest
{
    [Required]
    public byte[] Image0 { get; set; }

    [Required]
    public byte[] Image1 { get; set; }

    [Required]
    public int MinMatchLevel { get; set; }
}
