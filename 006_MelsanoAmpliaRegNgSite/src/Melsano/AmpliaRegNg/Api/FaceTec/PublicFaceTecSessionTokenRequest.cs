/*
 * Anonymous session-token request body; the required State is checked before a token is issued.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.FaceTec;

public class PublicFaceTecSessionTokenRequest
{
    [Required]
    public string State { get; set; }
}
