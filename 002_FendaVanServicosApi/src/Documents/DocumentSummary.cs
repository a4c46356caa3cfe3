/*
 * Listing view of a document: ID, title, completion flag, type and creation date, with the
 * proponent and the notary's office each given as an ID paired with a display name.
 */
using System;

namespace FendaVan.Servicos.Api.Documents
{
    public class DocumentSummary : IDocumentSummary
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public bool IsComplete { get; set; }

        public Guid ProponentId { get; set; }

        public string Proponent { get; set; }

        public Guid NotarysOfficeId { get; set; }

        public string NotarysOffice { get; set; }

        public DocumentType Type { get; set; }

        public DateTimeOffset DateCreated { get; set; }
    }
}
