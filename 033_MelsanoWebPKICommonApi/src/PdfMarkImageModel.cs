/*
 * Image for a mark element: a resource plus nullable double opacity.
 */
namespace Melsano.WebPki.CommonApi {
	public class PdfMarkImageModel {
		public PdfMarkImageModel() {}

		public double? Opacity { get; set; }

		public ResourceContentOrReference Resource { get; set; }
	}
}
