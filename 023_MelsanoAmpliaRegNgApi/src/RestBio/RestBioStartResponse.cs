/*
 * Start result with an optional session URL and a required state token.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class RestBioStartResponse
{
	public string? SessionUrl { get; set; }
	public string State { get; set; } = null!;
}
