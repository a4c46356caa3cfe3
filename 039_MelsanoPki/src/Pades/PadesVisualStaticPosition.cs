using System.Drawing;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Holds the size and position of a signature footnote in a PDF document. Used to create a
	/// <see cref="PadesVisualRepresentation"/>.
	/// </summary>
	public class PadesVisualStaticPosition {

		/// <summary>
		/// Creates a new PdfSignatureStaticPosition, with the specified size and page number.
		/// </summary>
		/// <param name="rectangle">Size and position of the signature footnote</param>
		/// <param name="pageNumber">Page number of the signature footnote</param>
		public PadesVisualStaticPosition(Rectangle rectangle, int pageNumber) {
			// No validation is done here; the rectangle is later read as X/Y for left/bottom in
			// PDF points.
			Rectangle = rectangle;
			PageNumber = pageNumber;
		}

		/// <summary>
		/// <para>Gets or sets the position and size of the signature's footnote.</para>
		/// <note type="implementnotes">
		/// Not a typo. It should be "footnote". Not "footer". It is "nota de rodapé" in portuguese.
		/// </note>
		/// </summary>
		public Rectangle Rectangle { get; set; }

		/// <summary>
		/// Gets or sets the footnote's page number
		/// </summary>
		public int PageNumber { get; set; }
	}
}
