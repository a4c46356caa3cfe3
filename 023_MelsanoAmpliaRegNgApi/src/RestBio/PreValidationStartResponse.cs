#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Failures come through the base response; SessionUrl may be null.
/// </summary>
public class PreValidationStartResponse : FailableResponse<PreValidationStartFailures>
{
    public string? SessionUrl { get; set; }
	/// <summary>
    /// Mock only. State cannot be unpacked in the client.
	/// </summary>
    public string State { get; set; } = null!;
}
