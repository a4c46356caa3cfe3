/*
 * Listing view of a travel permit as an IDocumentSummary: id, title, completion flag, proponent
 * and notary's office each as id plus display name, document type, creation time, and the minor's
 * and escort's names.
 */
using FendaVan.Servicos.Api.Documents;
using System;

namespace FendaVan.Servicos.Api.TravelPermits
{
    public class TravelPermitSummary : IDocumentSummary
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
        public string MinorName { get; set; }
        public string EscortName { get; set; }
    }
}
