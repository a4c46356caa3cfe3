/*
 * Input for creating a document: the uploaded file, its document type, a title and the signers to
 * attach.
 */
using FendaVan.Servicos.Api.Signers;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Documents
{
    public class CreateDocumentRequest
    {
        public UploadModel File { get; set; }
        public DocumentType Type { get; set; }
        public string Title { get; set; }
        public List<SignerData> Signers { get; set; }
    }
}
