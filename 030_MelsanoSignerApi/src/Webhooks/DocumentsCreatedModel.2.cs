using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{
    /// <summary>
    /// Webhook payload listing the documents created in one event.
    /// </summary>
    public class DocumentsCreatedModel
    {

        /// <summary>
        /// Lista de documentos criados
        /// </summary>
        public List<DocumentInformationModel> Documents { get; set; }

    }
}
