#nullable enable
namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// MatchLevel ranges 1 to 1000 and may be null. Example: 519 meets a threshold of 500, not 600.
/// </summary>
public class SubmitPreValidationDocumentResponse : FailableResponse<PreValidationDocumentFailures>
{
	/// <summary>
	/// True if the face identified on the document matches the face identified on liveness.
	/// </summary>
	/// <example>true</example>
	public bool FaceMatched { get; set; }
	/// <summary>
	/// The matching level. Ranges from 1-1000. If the Threshold parameters were set to values greater than 1, the level should be equal or greater than those. 
	/// </summary>
	/// <example>519</example>
	public int? MatchLevel { get; set; } = null!;
	public int AttemptsRemaining { get; set; }
}
