using System;

namespace Melsano.Psc.Api.PendingSignatures
{
    /// <summary>
    /// Download reference only; the document content itself is not part of this model.
    /// </summary>
    public class PendingSignatureDocumentModel
    {
        /// <summary>
        /// Token required to download the PDF document
        /// </summary>
        public string DocumentTicket { get; set; }

        /// <summary>
        /// Uri where the PDF document can be downloaded
        /// </summary>
        public Uri DocumentUri { get; set; }
    }
}
