using Melsano.Pki;
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades
{
	/// <summary>
	/// Pages control dictionaries associated with a page are structured as a hierarchical tree
	/// The leaves of the tree are the page dictionaries, holding the individual pages
	/// The internal nodes of the tree are intermediate nodes. These are dictionaries that represent collections of pages
	/// </summary>
	internal class PkiPdfPagesControl : PkiPdfObjectRevision
	{
		private PkiPdfArray _Pages;

        /// <summary>
        /// Pages control constructor
        /// </summary>
        /// <param name="pdfPages"></param>
		public PkiPdfPagesControl(PdfDictionary pdfPages) : base(pdfPages)
		{
			// A node with a missing Kids entry, or a Kids entry that is not an array, leaves Pages
			// null.
			PdfArray kids = pdfPages.GetAsArray(PdfName.Kids);
			if (kids == null)
			{
				return;
			}
			// Kids is passed with the node dictionary so the array takes that node's number,
			// generation and offset.
			Pages = new PkiPdfArray(kids, pdfPages);
		}

        /// <summary>
        /// Kids (array containing indirect references to immediate children of node)
        /// </summary>
		public PkiPdfArray Pages
		{
			get { return _Pages; }
			set { _Pages = value; }
		}
	}
}
