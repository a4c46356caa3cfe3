/*
 * Input that pairs a subject identifier with a portrait image and an integer minimum match level;
 * all three are marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

public class FaceTecMatch3d2dFacePortraitRequest
{
    [Required]
    public string SubjectIdentifier { get; set; }
    
    [Required]
    public byte[] Image { get; set; }
    
    [Required]
    public int MinMatchLevel { get; set; }
}
