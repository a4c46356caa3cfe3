/*
 * Webhook payload listing the created documents.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{
    public class DocumentsCreatedModel
    {
        public List<DocumentInformationModel> Documents { get; set; }
    }
}
