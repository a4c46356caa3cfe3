using System.Collections.Generic;
using Melsano.Spa.Api;

namespace Melsano.TelreTo.Api.Documents {

	/// <summary>
	/// Finds a document by its key or, when no key is given, by the digest of an uploaded file.
	/// </summary>
	public class ValidateDocumentRequest {
		public string Key { get; set; }
		public UploadModel File { get; set; }
	}

	/// <summary>
	/// Found is false when no document matches; otherwise the document and its signers are given.
	/// </summary>
	public class ValidateDocumentResponse {
		public bool Found { get; set; }
		public DocumentModel Document { get; set; }
		public List<SignerModel> Signers { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Documents {

	/// <summary>
	/// The document found by its key; Found is false when the key names no document.
	/// </summary>
	public class DocumentQueryResponse {
		public bool Found { get; set; }
		public DocumentModel Document { get; set; }
	}
}
