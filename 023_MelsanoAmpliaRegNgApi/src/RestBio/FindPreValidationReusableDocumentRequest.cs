using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Validation requires State; an empty string also fails Required.
/// </summary>
public class FindPreValidationReusableDocumentRequest
{
	/// <summary>
	/// State token issued to the holder (same we send to her earlier over the wire, when sessions begin).
	/// </summary>
	[Required]
	public string State { get; set; } = null!;
}
