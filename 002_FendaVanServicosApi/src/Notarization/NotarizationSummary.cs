/*
 * Adds a file ID and file location to the shared notary service summary fields.
 */
using FendaVan.Servicos.Api.NotaryRecords;
using FendaVan.Servicos.Api.NotaryServices;
using System;

namespace FendaVan.Servicos.Api.Notarization
{
    public class NotarizationSummary : NotaryServiceSummary
    {
        public string FileLocation { get; set; }
        public Guid FileId { get; set; }
    }
}
