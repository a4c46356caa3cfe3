using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Both tokens are required, and empty strings fail Required too; ReuseState comes from
/// FindPreValidationReusableDocumentResponse.
/// </summary>
public class ReusePreValidationDocumentRequest
{
	/// <summary>
	/// State token issued to the holder (same we send to her earlier over the wire, when sessions begin).
	/// </summary>
	[Required]
	public string State { get; set; } = null!;

	/// <summary>
	/// ReuseState returned by a previous FindPreValidationsReusableDocument request.
	/// </summary>
	[Required]
	public string ReuseState { get; set; } = null!;
}
