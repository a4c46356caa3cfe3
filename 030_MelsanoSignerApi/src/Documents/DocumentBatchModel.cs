/*
 * Snapshot of a batch's progress: its type, owning agent, total, initialized and completed counts,
 * and status.
 */
using Melsano.Signer.Api.Documents;
using System;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentBatchModel
    {
        public Guid Id { get; set; }

        public BatchTypes Type { get; set; }

        public Guid AgentId { get; set; }

        public int TotalDocumentsCount { get; set; }

        public int InitializedCount { get; set; }

        public int CompletedCount { get; set; }

        public DocumentBatchStatus Status { get; set; }
    }
}
