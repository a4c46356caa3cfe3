/*
 * Summary of one PEP import run: the agent who started it, when it ran, its status and completion
 * time, plus the failure reason, failed row numbers and count, and a download link.
 */
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.Pep
{
	public class PepImportSummary
	{
		public Guid Id { get; set; }
		public Guid FileId { get; set; }
		public Guid AgentId { get; set; }
		public string AgentName { get; set; }
		public DateTimeOffset Date { get; set; }
		public PepImportStatus Status { get; set; }
		public DateTimeOffset? CompletedDate { get; set; }
		public PepImportFailures? Failure { get; set; }
		public List<int> FailedRows { get; set; }
		public int? FailedRowsCount { get; set; }

		public string DownloadUrl { get; set; }
	}
}
