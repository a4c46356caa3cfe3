/*
 * Issues ticket strings that grant a flow action to a recipient reached by email, application,
 * user, SMS or WhatsApp, or several actions in one email, and decodes them back into DTOs.
 * IsMultiActionTicket tells which decoder fits a ticket, and decoding checks validity unless
 * ensureValidity is false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Services
{
	public interface IFlowActionTicketProvider
	{
		Task<string> IssueEmailTicketAsync(Guid flowActionId, string recipientEmail, Guid? ruleUserId = null, DateTimeOffset? date = null);
		Task<string> IssueApplicationTicketAsync(Guid flowActionId, Guid applicationId, Guid? ruleUserId = null, DateTimeOffset? date = null);
		Task<string> IssueUserTicketAsync(Guid flowActionId, Guid userId, Guid? ruleUserId = null, DateTimeOffset? date = null);
		Task<string> IssueSMSTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null);
		Task<string> IssueWhatsappTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null);
		/// <summary>
		/// The multi-action ticket binds a list of actions to one email address and a required user
		/// id.
		/// </summary>
		Task<string> IssueMultipleActionInEmailTicketAsync(List<FlowActionDto.TicketAction> flowActions, string recipientEmail, Guid userId, DateTimeOffset? date = null);
		Task<FlowActionDto.FlowActionTicketDto> DecodeAsync(string ticket, bool ensureValidity = true);
		Task<FlowActionDto.MultiFlowActionTicketDto> DecodeMultiAsync(string ticket, bool ensureValidity = true);
		bool IsMultiActionTicket(string ticket);
	}
}
