/*
 * Response holding access tickets for a document's info, its download and its file download, and
 * one ticket per envelope file keyed by Guid.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentAccessTicketResponse
    {
        public string DocumentAccessInfoTicket { get; set; }

        public string DocumentAccessDownloadTicket { get; set; }

        public string DocumentAccessFileDownloadTicket { get; set; }

        public Dictionary<Guid, string> DocumentAccessEnvelopeFileAccessTickets { get; set; }
    }
}
