#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Nullable and without Required, unlike the pre-validation requests' State.
/// </summary>
public class RestBioPublicStartRequest
{
	/// <summary>
	/// The state parameter returned by the public api validation link.
	/// </summary>
	public string? State { get; set; }
}
