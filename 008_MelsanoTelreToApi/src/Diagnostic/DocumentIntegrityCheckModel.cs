using System;

namespace Melsano.TelreTo.Api.Diagnostic {

	/// <summary>
	/// Progress of the document integrity check: how many documents were checked, how many failed,
	/// the last one processed and when the run started, was last updated and completed.
	/// </summary>
	public class DocumentIntegrityCheckModel {
		public DiagnosticCheckStatus Status { get; set; }
		public int ProcessedCount { get; set; }
		public int ErrorCount { get; set; }
		public Guid? LastProcessedDocumentId { get; set; }
		public DateTimeOffset? StartedAt { get; set; }
		public DateTimeOffset? LastUpdatedAt { get; set; }
		public DateTimeOffset? CompletedAt { get; set; }
	}
}
