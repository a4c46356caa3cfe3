using Melsano.Pki;
using iTextSharp.text.pdf;
using System.Collections.Generic;

namespace Melsano.Pki.Pades
{
	/// <summary>
	/// PdfArray holds indirect references objects and are usually associated with some form of control dictionary
	/// </summary>
	internal class PkiPdfArray : PkiPdfObjectRevision
	{
		private readonly List<PkiPdfObjectReference> _References;

		/// <summary>
		/// The revision data comes from refObject when one is given, so an array held directly
		/// inside a dictionary takes that dictionary's number, generation and offset.
		/// </summary>
		internal PkiPdfArray(PdfObject pdfArray, PdfObject refObject = null) : base(refObject ?? pdfArray)
		{
			_References = new List<PkiPdfObjectReference>();

			var array = pdfArray as PdfArray;

			// A non-array object leaves References empty rather than null.
			if (array == null)
				return;

			foreach (var arrayItem in array.ArrayList)
			{
				// Direct objects in the array are skipped; only indirect references are kept, in
				// their array order.
				var reference = arrayItem as PrIndirectReference;
				if (reference == null)
					continue;

				References.Add(new PkiPdfObjectReference(reference.Number, reference.Generation));
			}
		}

		public List<PkiPdfObjectReference> References => _References;
	}
}
