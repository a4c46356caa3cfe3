using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RestBio;

public class PreValidationDocumentFile
{
	/// <summary>
	/// Blob storage id of document being sent. Set this id to resend a previously sent document, in case the warranty expires and it is needed to redo the document validation process.
	/// Can be ignored for file content based prevalidation.
	/// </summary>
	/// <example>c992a5a2-e50c-4268-a0ab-73b828453649</example>
	public Guid StorageId { get; set; }
	/// <summary>
	/// FileName and MimeType are required even when StorageId is used; an unset StorageId is
	/// Guid.Empty.
	/// </summary>
	[Required]
	public string FileName { get; set; } = null!;
	[Required]
	public string MimeType { get; set; } = null!;
}
