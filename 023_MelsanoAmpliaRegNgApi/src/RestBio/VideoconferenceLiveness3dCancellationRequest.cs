#nullable  enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// State is nullable here, unlike RestBioStartResponse.State.
/// </summary>
public class VideoconferenceLiveness3dCancellationRequest
{
	/// <summary>
	/// Signed object. Retrieved by GET .../restbio/start.
	/// </summary>
	public string? State { get; set; }
}
