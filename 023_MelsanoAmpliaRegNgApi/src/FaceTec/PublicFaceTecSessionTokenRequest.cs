/*
 * Session token request from the shared FaceTec library, extended with a required State string.
 */
using System.ComponentModel.DataAnnotations;

using Melsano.FaceTec.Api.SessionToken;

namespace Melsano.AmpliaRegNg.Api.FaceTec
{
  public class PublicFaceTecSessionTokenRequest : FaceTecSessionTokenRequest
  {
    [Required]
    public string State { get; set; }
  }
}
