/*
 * Issues and decodes observer email tickets. The issue method wraps a document id and observer id
 * in a DTO and hands it to the base provider's protect method. The decode method passes the ticket
 * to the base decode method. Both use the Tickets blob folder and the same DTO type, so the two
 * calls match each other.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Commons.BlobStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services;

public class ObserverTicketProvider: BaseTicketProvider, IObserverTicketProvider
{
    public ObserverTicketProvider(IDataProtectionProvider dataProtectionProvider,
        ILogger<FlowActionTicketProvider> logger, IBlobStorage<BlobStorageFolders> blobStorage,
        ExceptionBuilder exceptionBuilder) :
        base(dataProtectionProvider, logger, blobStorage, exceptionBuilder)
    {
    }

    public Task<string> IssueObserverEmailTicketAsync(Guid documentId, Guid observerId)
    {
        var data = new ObserverTicketDto { DocumentId = documentId, ObserverId = observerId };

        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    public Task<ObserverTicketDto> DecodeAsync(string ticket)
    {
        return base.DecodeAsync<ObserverTicketDto>(ticket, BlobStorageFolders.Tickets);
    }
}
