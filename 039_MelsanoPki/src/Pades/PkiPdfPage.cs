using Melsano.Pki;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades
{
	/// <summary>
	/// Page dictionary
	/// </summary>
	internal class PkiPdfPage : PkiPdfObjectRevision
	{
		private PkiPdfObjectReference _AnnotationsIndirectRef;
		private PkiPdfArray _AnnotationsRef;

        /// <summary>
        /// Page dictionary constructor. Retrieves the annotation references
        /// </summary>
        /// <param name="pdfPage"></param>
		internal PkiPdfPage(PdfDictionary pdfPage) : base(pdfPage)
		{
			// A page without Annots leaves both annotation properties null.
			PdfObject annotObj = pdfPage.Get(PdfName.Annots);
			if (annotObj == null)
			{
				return;
			}

			// Annots given as an indirect reference only records that reference; the array it
			// points to is not read here, so AnnotationsRef stays null.
			var indirectRef = annotObj as PrIndirectReference;
			if (indirectRef != null)
			{
				AnnotationsIndirectRef = new PkiPdfObjectReference(indirectRef.Number, indirectRef.Generation);
				return;
			}

			// An Annots value that is neither a reference nor an array is ignored.
			var array = annotObj as PdfArray;
			if (array == null)
			{
				return;
			}

			// The array is direct inside the page, so the page dictionary supplies its revision
			// data.
			AnnotationsRef = new PkiPdfArray(array, pdfPage);
		}

        /// <summary>
        /// Indirect references to annotations (non-empty collection in cross-reference table)
        /// </summary>
		public PkiPdfObjectReference AnnotationsIndirectRef
		{
			get { return _AnnotationsIndirectRef; }
			set { _AnnotationsIndirectRef = value; }
		}

        /// <summary>
        /// Indirect references to annotations array
        /// </summary>
		public PkiPdfArray AnnotationsRef
		{
			get { return _AnnotationsRef; }
			set { _AnnotationsRef = value; }
		}

		/// <summary>
		/// At most one of the two flags is true for a page built by this constructor.
		/// </summary>
		public bool HasAnnotationsIndirectRef => AnnotationsIndirectRef != null;

		public bool HasAnnotations => AnnotationsRef != null;
	}
}
