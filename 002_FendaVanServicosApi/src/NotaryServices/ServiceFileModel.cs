/*
 * File entry for a service, adding an optional signer ID, a client-signed flag and a
 * printer-friendly location.
 */
using System;

namespace FendaVan.Servicos.Api.NotaryServices
{
    public class ServiceFileModel : FileModel
    {
        public Guid? SignerId { get; set; }
        public bool ClientSigned { get; set; }
        public string PrinterFriendlyLocation { get; set; }
    }
}
