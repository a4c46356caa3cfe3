/*
 * Batch record extended with the target folder and the subscription of the generated documents.
 */
using Melsano.Signer.Api.Documents;
using System;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentGenerationModel: DocumentBatchModel
    {
        public Guid? FolderId { get; set; }

        public Guid SubscriptionId { get; set; }
    }
}
