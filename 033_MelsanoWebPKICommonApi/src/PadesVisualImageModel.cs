/*
 * Pairs an image resource with nullable opacity and alignment settings.
 */
using Melsano.Pki.Pades;

namespace Melsano.WebPki.CommonApi {
	public class PadesVisualImageModel {
		public PadesVisualImageModel() {}

		public ResourceContentOrReference Resource { get; set; }

		/// <summary>
		/// Whole number here, unlike PdfMarkImageModel's double opacity.
		/// </summary>
		public int? Opacity { get; set; }

		public PadesHorizontalAlign? HorizontalAlign { get; set; }

		public PadesVerticalAlign? VerticalAlign { get; set; }
	}
}
