using System;

namespace Melsano.AmpliaReg.Api.Document
{
    /// <summary>
    /// Carries no length or digest, unlike uploads. SpecialType is nullable, so a document need not
    /// have one.
    /// </summary>
    public class DocumentModel
    {
        /// <summary>
        /// Identificador da documentação
        /// </summary>
        public Guid Id { get; set; }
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
        /// Tipo especial do Documento
        /// </summary>
        public DocumentSpecialTypes? SpecialType { get; set; }
    }
}
