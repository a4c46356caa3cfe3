/*
 * Webhook payload listing deleted documents and the deletion action applied.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentsDeletedModel
    {
        public DocumentsDeletedAction Action { get; set; }

        public List<DocumentInformationModel> Documents { get; set; }
    }
}
