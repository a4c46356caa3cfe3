using Melsano.TelreTo.Api.Documents;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.DocumentKeys {

	public class DocumentKeySummary {
		public string Key { get; set; }
		public string FormattedKey { get; set; }
	}

	public class DocumentKeyModel : DocumentKeySummary {
	}

	public class AllocateDocumentKeyRequest {
		public Dictionary<string, List<string>> ProvisionalMetadata { get; set; }
	}

	public class AllocateDocumentKeyBatchRequest : AllocateDocumentKeyRequest {
		public int Count { get; set; }
	}

	/// <summary>
	/// Found is false for an unknown key; a known key without a document carries its provisional
	/// metadata instead of the Document.
	/// </summary>
	public class DocumentKeyQueryResponse {
		public bool Found { get; set; }
		public string FormattedKey { get; set; }
		public bool HasDocument { get; set; }
		public Dictionary<string, List<string>> ProvisionalMetadata { get; set; }
		public DocumentModel Document { get; set; }
	}

	public class PublicDocumentKeyQueryResponse : DocumentKeyQueryResponse {
		public List<SignerModel> Signers { get; set; }
	}
}

namespace Melsano.TelreTo.Api.DocumentKeys {

	/// <summary>
	/// A signature session checks a key the signer typed before it is used.
	/// </summary>
	public class ValidateDocumentKeyRequest {
		public string Key { get; set; }
	}

	public class ValidateDocumentKeyResponse {
		public DocumentKeyValidationResults Result { get; set; }
	}
}
