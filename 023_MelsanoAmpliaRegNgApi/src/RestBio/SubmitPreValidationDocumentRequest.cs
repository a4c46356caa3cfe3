using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Only State is required; Front, Back and DigitalCnh are each optional, so a request may send any
/// subset.
/// </summary>
public class SubmitPreValidationDocumentRequest
{
	/// <summary>
	/// State token issued to the holder (same we send to her earlier over the wire, when sessions begin).
	/// </summary>
	[Required]
	public string State { get; set; } = null!;
	/// <summary>
	/// Front side or wrong side + photo
	/// </summary>
	public PreValidationDocumentFile? Front { get; set; }

	/// <summary>
	/// Back side, if required
	/// </summary>
	public PreValidationDocumentFile? Back { get; set; }

	/// <summary>
	/// Digital CNH, if required
	/// </summary>
	public PreValidationDocumentFile? DigitalCnh { get; set; }
}
