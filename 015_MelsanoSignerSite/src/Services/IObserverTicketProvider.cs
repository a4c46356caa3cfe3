/*
 * Issues an observer ticket for a document and an observer, and decodes a ticket back into an
 * ObserverTicketDto.
 */
using Melsano.Pki;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Services;

public interface IObserverTicketProvider
{
    Task<string> IssueObserverEmailTicketAsync(Guid documentId, Guid observerId);
    Task<ObserverTicketDto> DecodeAsync(string ticket);
}
