/*
 * Styled text run for PdfMarkElementModel.TextSections, with string color and optional size.
 */
using Melsano.Pki.Pdf;

namespace Melsano.WebPki.CommonApi {
	public class PdfTextSectionModel {
		public PdfTextSectionModel() {}

		public PdfTextStyle Style { get; set; }

		public string Text { get; set; }

		public string Color { get; set; }

		public double? FontSize { get; set; }
	}
}
