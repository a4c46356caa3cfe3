using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	/// <summary>
	/// Content and ContentType are both required to present the document.
	/// </summary>
	public class PendingSignatureDocument
	{
		/// <summary>
		/// Document content.
		/// </summary>
		[Required]
		public byte[]? Content { get; set; }

		/// <summary>
		/// Document content type.
		/// </summary>
		[Required]
		public string? ContentType { get; set; }
	}
}
