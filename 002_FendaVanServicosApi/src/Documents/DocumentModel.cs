/*
 * Detailed document view extending DocumentSummary with a SignerModel list declared with the new
 * modifier.
 */
using FendaVan.Servicos.Api.Signers;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Documents
{
    public class DocumentModel : DocumentSummary, IDocumentModel
    {
        public new List<SignerModel> Signers { get; set; }
    }
}
