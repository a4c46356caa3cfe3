/*
 * Input for a 3D-to-3D match: the inherited liveness scan data plus a required subject identifier,
 * the same shape as enrollment.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;

public class FaceTecMatch3d3dRequest : FaceTecLiveness3dRequest
{
    [Required]
    public string SubjectIdentifier { get; set; }
}
