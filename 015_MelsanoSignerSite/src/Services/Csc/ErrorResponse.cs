/*
 * Holds the numeric error code and the description read from a CSC JSON error body.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc;

public class ErrorResponse
{
    public int Error { get; set; }
    [JsonProperty("error_description")]
    public string? ErrorDescription { get; set; }
}
