/*
 * Liveness request from the shared FaceTec library, with a required State string added.
 */
using System.ComponentModel.DataAnnotations;

using Melsano.FaceTec.Api.Liveness;

namespace Melsano.AmpliaRegNg.Api.FaceTec
{
  public class PublicFaceTecLiveness3dRequest : FaceTecLiveness3dRequest
  {
    [Required]
    public string State { get; set; }
  }
}
