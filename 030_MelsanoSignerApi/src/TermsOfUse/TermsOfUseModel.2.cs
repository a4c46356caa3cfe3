using Melsano.Signer.Api.Media;
using System;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// One version of the terms of use and how to download it.
    /// </summary>
    public class TermsOfUseModel
    {
        /// <summary>
        /// Id da versão do termo.
        /// </summary>
        public int VersionId { get; set; }

        /// <summary>
        /// Indica se essa versão do termo é a que está vigente no momento.
        /// </summary>
        public bool IsCurrentUsedVersion { get; set; }

        /// <summary>
        /// Ticket para baixar o arquivo do termo: "/subscriptions/termsofuse/version/{VersionId}?ticket={ticket}"
        /// </summary>
        public TicketModel DownloadTicket { get; set; }

        /// <summary>
        /// Data de criação dessa versão do termo.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }
    }

}
