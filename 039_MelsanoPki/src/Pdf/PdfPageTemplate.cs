using iTextSharp.text;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf {
	/// <summary>
	/// Size and orientation of the pages a <see cref="PdfMarker"/> adds.
	/// </summary>
	public class PdfPageTemplate {

		public PaperSizes PageSize { get; set; } = PaperSizes.A4;

		public PageOrientations PageOrientation { get; set; } = PageOrientations.Portrait;

		/// <summary>
		/// A page size of its own, in PDF points (width, height): when set, the pages take it instead
		/// of <see cref="PageSize"/> and <see cref="PageOrientation"/>.
		/// </summary>
		public PadesSize CustomPageSize { get; set; }

		/// <summary>
		/// The page rectangle in PDF points, or null for a custom paper size without a
		/// <see cref="CustomPageSize"/>.
		/// </summary>
		internal Rectangle GetPageSize() {
			if (CustomPageSize != null) {
				return new Rectangle((float)CustomPageSize.Width, (float)CustomPageSize.Height);
			}
			Rectangle size;
			switch (PageSize) {
				case PaperSizes.A0: size = iTextSharp.text.PageSize.A0; break;
				case PaperSizes.A1: size = iTextSharp.text.PageSize.A1; break;
				case PaperSizes.A2: size = iTextSharp.text.PageSize.A2; break;
				case PaperSizes.A3: size = iTextSharp.text.PageSize.A3; break;
				case PaperSizes.A4: size = iTextSharp.text.PageSize.A4; break;
				case PaperSizes.A5: size = iTextSharp.text.PageSize.A5; break;
				case PaperSizes.A6: size = iTextSharp.text.PageSize.A6; break;
				case PaperSizes.A7: size = iTextSharp.text.PageSize.A7; break;
				case PaperSizes.A8: size = iTextSharp.text.PageSize.A8; break;
				case PaperSizes.Letter: size = iTextSharp.text.PageSize.Letter; break;
				case PaperSizes.Legal: size = iTextSharp.text.PageSize.Legal; break;
				case PaperSizes.Ledger: size = iTextSharp.text.PageSize.Tabloid; break;
				default: return null;
			}
			return PageOrientation == PageOrientations.Landscape ? size.Rotate() : size;
		}
	}
}
