using System;

namespace Melsano.AmpliaReg.Api.Document
{
    /// <summary>
    /// Mirrors UploadModel, with UploadId in place of Id. Length is an int, so sizes above
    /// 2,147,483,647 bytes cannot be stated.
    /// </summary>
    public class CreateDocumentRequest
    {
        /// <summary>
        /// Identificador do Upload
        /// </summary>
        public Guid UploadId { get; set; }
        /// <summary>
        /// Nome da documentação
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Tipo MIME da documentação
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// Tipo de documentação
        /// </summary>
        public string DocumentType { get; set; }
        /// <summary>
        /// Tamanho do arquivo
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Digest do arquivo
        /// </summary>
        public string Digest { get; set; }
    }
}
