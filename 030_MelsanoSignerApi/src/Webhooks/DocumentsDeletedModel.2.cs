using System.Collections.Generic;

namespace Melsano.Signer.Api.Webhooks
{

    /// <summary>
    /// Webhook payload listing deleted documents and the action applied to them.
    /// </summary>
    public class DocumentsDeletedModel
    {
        /// <summary>
        /// Ação realizada com o(s) documento(s) deletado(s)
        /// </summary>
        public DocumentsDeletedAction Action { get; set; }

        /// <summary>
        /// Lista de documentos deletados
        /// </summary>
        public List<DocumentInformationModel> Documents { get; set; }

    }
}
