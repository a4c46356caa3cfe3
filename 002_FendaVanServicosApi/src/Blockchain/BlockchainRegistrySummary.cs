/*
 * Summarizes a blockchain registry entry: its id, whether content is stored, date, file name,
 * location, content type and owner id.
 */
using System;

namespace FendaVan.Servicos.Api.Blockchain
{
    public class BlockchainRegistrySummary
    {
        public Guid Id { get; set; }
        public bool IsStored { get; set; }
        public DateTimeOffset Date { get; set; }
        public string FileName { get; set; }
        public string Location { get; set; }
        public string ContentType { get; set; }
        public Guid OwnerId { get; set; }
    }
}
