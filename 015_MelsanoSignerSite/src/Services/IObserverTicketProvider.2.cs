/*
 * Issues an email ticket for a document observer and decodes a ticket back into an observer DTO.
 */
using System;
using System.Threading.Tasks;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Services
{
	public interface IObserverTicketProvider
	{
		Task<string> IssueObserverEmailTicketAsync(Guid documentId, Guid observerId);
		Task<ObserverTicketDto> DecodeAsync(string ticket);
	}
}
