/*
 * Describes a PDF's signatures: an optional PDF/A standard, page count, string metadata and
 * signers, where each signer extends the CAdES signer with a document-timestamp flag, field name,
 * reason and location.
 */
using Melsano.Pki.Pades;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	public class PadesSignatureModel {
		public PdfAStandards? PdfAStandard { get; set; }
		public int PagesCount { get; set; }
		public Dictionary<string, string> Metadata { get; set; }
		public List<PadesSignerModel> Signers { get; set; }
	}

	public class PadesSignerModel : CadesSignerModel {
		public bool IsDocumentTimestamp { get; set; }
		public string SignatureFieldName { get; set; }
		public string Reason { get; set; }
		public string Location { get; set; }
	}
}
