/*
 * Summary of one web signature: id, time, file name and content type, whether it was stored,
 * signer id and description, plus a location and a printer-friendly location.
 */
using System;

namespace FendaVan.Servicos.Api.WebSignatures
{
    public class WebSignatureSummary
    {
        public Guid Id { get; set; }
        public DateTimeOffset Date { get; set; }
        public string FileName { get; set; }
        public bool IsStored { get; set; }
        public string ContentType { get; set; }
        public string SignerDescription { get; set; }
        public string Location { get; set; }
        public Guid SignerId { get; set; }
        public string PrinterFriendlyLocation { get; set; }
    }
}
