using System.Collections.Generic;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// The signatures and PDF structures of the document, each read on first use.
	/// </summary>
	public partial class PadesSignature {

		List<PadesSignerInfo> _signers;

		/// <summary>
		/// The signatures (including document timestamps) in the document, in field order.
		/// </summary>
		public List<PadesSignerInfo> Signers => _signers ?? (_signers = getSigners());

		/// <summary>
		/// The entries of the document's Info dictionary.
		/// </summary>
		public IDictionary<string, string> Metadata => _pdfHandler.GetMetadata();

		internal List<PkiPdfAnnotation> PdfAnnotations => _annotations.IsLoaded ? _annotations.Value : (_annotations.Value = getAnnotations());

		internal IEnumerable<PkiPdfPage> PdfPages => _pdfPages.IsLoaded ? _pdfPages.Value : (_pdfPages.Value = getPages());

		internal List<PkiPdfPagesControl> PdfPagesControlRevisions => _pdfPagesControlRevisionsDictionary.IsLoaded ? _pdfPagesControlRevisionsDictionary.Value : (_pdfPagesControlRevisionsDictionary.Value = getPagesControlRevisions());

		internal Dictionary<int, List<PkiPdfPage>> PdfPagesDictionary => _pdfPagesDictionary.IsLoaded ? _pdfPagesDictionary.Value : (_pdfPagesDictionary.Value = getPagesRevisions());
	}
}
