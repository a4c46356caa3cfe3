using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Single member numbered 1, so zero means no event type.
	/// </summary>
	public enum WebhookEventTypes
	{
		[Code("DOC_SCMP")]
		DocumentSignatureCompleted = 1,

		// Name another version of the site gives it (same code).
		[Code("DOC_SCMP")]
		DocumentSigned = DocumentSignatureCompleted,
	}
}
