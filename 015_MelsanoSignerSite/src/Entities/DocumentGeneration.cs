/*
 * A DocumentBatch whose Type is always Generation, tied to a subscription and optionally to a
 * folder.
 */
using Melsano.Signer.Api;
using System;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentGeneration : DocumentBatch
    {
        public override BatchTypes Type => BatchTypes.Generation;

        public Folder? Folder { get; set; }
        public Guid? FolderId { get; set; }

        public Subscription Subscription { get; set; }
        public Guid SubscriptionId { get; set; }
    }
}
