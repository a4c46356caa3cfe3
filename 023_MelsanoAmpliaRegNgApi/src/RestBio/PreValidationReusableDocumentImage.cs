#nullable enable

namespace Melsano.AmpliaRegNg.Api.RestBio;

/// <summary>
/// Both fields are nullable strings; check them before use.
/// </summary>
public class PreValidationReusableDocumentImage
{
	/// <summary>
	/// Blob storage file location.
	/// </summary>
	public string? Location { get; set; } = null!;
	/// <summary>
	/// Mime type of the file (image, integration).
	/// </summary>
	/// <example>image/png, application/pdf</example>
	public string? MimeType { get; set; } = null!;
}
