using Melsano.AmpliaReg.Api.Uploads;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Document
{
    /// <summary>
    /// Deletions, new uploads and updates travel in one request, and any list may be null or empty.
    /// New files use UploadModel, the others DocumentModel.
    /// </summary>
    public class SaveDocumentRequest
    {
        /// <summary>
        /// Documentos a serem deletados
        /// </summary>
        public List<DocumentModel> DeleteFiles { get; set; }
        /// <summary>
        /// Documentos a serem carregados
        /// </summary>
        public List<UploadModel> UploadFiles { get; set; }
        /// <summary>
        /// Documentos a serem atualizados
        /// </summary>
        public List<DocumentModel> UpdatedFiles { get; set; }
    }
}
