/*
 * Anonymous config request body; the required State carries the issued session token.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.FaceTec;

public class PublicFaceTecConfigRequest
{
    [Required]
    public string State { get; set; }
}
