/*
 * Completion request carrying an optional ticket and state token, both nullable.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

public class RestBioCompleteRequest
{
	public string? Ticket { get; set; }
	public string? State { get; set; }
}
