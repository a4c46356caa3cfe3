/*
 * Wraps a document id and observer id in an ObserverTicketDto and passes it to the base class's
 * ProtectAsync to get a ticket string. DecodeAsync turns such a string back into the DTO through
 * the base class's generic DecodeAsync.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public class ObserverTicketProvider : BaseTicketProvider, IObserverTicketProvider
    {
        /// <summary>
        /// Passes every dependency to BaseTicketProvider unchanged and keeps no state of its own.
        /// </summary>
        public ObserverTicketProvider(
            IDataProtectionProvider dataProtectionProvider,
            ILogger<FlowActionTicketProvider> logger,
            IBlobStorage<BlobStorageFolders> blobStorage,
            ExceptionBuilder exceptionBuilder)
            : base(dataProtectionProvider, logger, blobStorage, exceptionBuilder)
        {
        }

        public Task<string> IssueObserverEmailTicketAsync(Guid documentId, Guid observerId)
        {
            var payload = new ObserverTicketDto { DocumentId = documentId, ObserverId = observerId };
            // Issuing and decoding both name BlobStorageFolders.Tickets, so the two calls must
            // keep passing the same folder.
            return ProtectAsync(payload, BlobStorageFolders.Tickets);
        }

        public Task<ObserverTicketDto> DecodeAsync(string ticket)
        {
            return DecodeAsync<ObserverTicketDto>(ticket, BlobStorageFolders.Tickets);
        }
    }
}
