using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Documents {

	public class DocumentSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public string Key { get; set; }
		public string FormattedKey { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		public DateTimeOffset? AvailableUntil { get; set; }
		public SignatureTypes SignatureType { get; set; }
		public DocumentFileModel OriginalFile { get; set; }
		public DocumentFileModel MarkedFile { get; set; }
		public DocumentFileModel SignedFile { get; set; }
	}

	public class DocumentModel : DocumentSummary {
		public List<SignerSummary> Signers { get; set; }
		public Dictionary<string, List<string>> Metadata { get; set; }
		public List<Guid> SignatureSessionIds { get; set; }
	}

	public class DocumentFileModel {
		public string Name { get; set; }
		public string MimeType { get; set; }
		public long Length { get; set; }
		public string Url { get; set; }
	}

	/// <summary>
	/// A regular expression a file name must match; see AcceptableFileNamePatternExtensions.Matches.
	/// </summary>
	public class AcceptableFileNamePattern {
		public string Pattern { get; set; }
		public bool CaseSensitive { get; set; }
		public bool MatchNameOnly { get; set; }
		/// <summary>
		/// Whether a file of this pattern may be given by typing its document key.
		/// </summary>
		public bool AllowKeyInput { get; set; }
	}
}
