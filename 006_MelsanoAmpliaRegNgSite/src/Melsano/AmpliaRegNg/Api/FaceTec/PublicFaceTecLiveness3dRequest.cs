/*
 * Liveness scan request plus the required State session token for anonymous callers.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.AmpliaRegNg.Api.FaceTec;

public class PublicFaceTecLiveness3dRequest : FaceTecLiveness3dRequest
{
    [Required]
    public string State { get; set; }
}
