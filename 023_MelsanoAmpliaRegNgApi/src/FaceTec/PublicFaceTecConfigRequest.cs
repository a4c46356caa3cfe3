/*
 * Request body that carries only a State string, which validation requires.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.FaceTec
{
  public class PublicFaceTecConfigRequest
  {
    [Required]
    public string State { get; set; }
  }
}
