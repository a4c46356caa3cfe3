/*
 * One cross-reference entry with its parsed object. GetPdfObjects skips entries where IsFromStream
 * is set.
 */
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza {
	internal class XRefElement {
		public int Offset { get; set; }
		public int Number { get; set; }
		public int Generation { get; set; }
		public bool IsFromStream { get; set; }
		public PdfObject PdfObject { get; set; }
	}
}
