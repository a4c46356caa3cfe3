/*
 * Holds image settings for a visual signature: a resource, an optional opacity and optional
 * horizontal and vertical alignments.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPKI.API.Models {
	public class PadesVisualImageModel {
		public ResourceContentOrReference Resource { get; set; }
		public int? Opacity { get; set; }
		public PadesHorizontalAlign? HorizontalAlign { get; set; }
		public PadesVerticalAlign? VerticalAlign { get; set; }
	}

	/// <summary>
	/// Holds a resource as a Url or as Content bytes with a MimeType.
	/// </summary>
	public class ResourceContentOrReference {
		public string Url { get; set; }
		public byte[] Content { get; set; }
		public string MimeType { get; set; }
	}
}
