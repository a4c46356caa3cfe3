/*
 * Issues and decodes string tickets tied to flow actions: single actions, batches, and centralized
 * documents or document groups. Issue methods return the ticket string, and their optional date is
 * null when omitted. The Is*Ticket checks take only the string and run synchronously, so a caller
 * can test a ticket's kind before choosing the matching Decode method.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

namespace Melsano.Signer.Site.Services;

public interface IFlowActionTicketProvider
{
    /// <summary>
    /// Single-action issuers differ only in the recipient, which is an email, an application, a
    /// user, or a phone for SMS or WhatsApp; ruleUserId is optional on each.
    /// </summary>
    Task<string> IssueEmailTicketAsync(Guid flowActionId, string recipientEmail, Guid? ruleUserId = null, DateTimeOffset? date = null);
    Task<string> IssueApplicationTicketAsync(Guid flowActionId, Guid applicationId, Guid? ruleUserId = null, DateTimeOffset? date = null);
    Task<string> IssueUserTicketAsync(Guid flowActionId, Guid userId, Guid? ruleUserId = null, DateTimeOffset? date = null);
    Task<string> IssueSMSTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null);
    Task<string> IssueWhatsappTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = null, DateTimeOffset? date = null);
    /// <summary>
    /// Batch tickets carry several ticket actions for one user; scopeToDocumentGroup defaults to
    /// false.
    /// </summary>
    Task<string> IssueBatchActionInEmailTicketAsync(List<FlowActionDto.TicketAction> flowActions, string recipientEmail, Guid userId, DateTimeOffset? date = null, bool scopeToDocumentGroup = false);
    Task<string> IssueCentralizedEmailTicketAsync(Guid documentId, string recipientEmail, DateTimeOffset? date = null);
    Task<string> IssueCentralizedSingleLinkTicketAsync(Guid documentId, List<FlowActionDto.CentralizedTicketParticipant> participants, Guid? requesterUserId, Guid? requesterApplicationId, DateTimeOffset? date = null);
    Task<string> IssueCentralizedGroupLinkTicketAsync(Guid documentGroupId, List<FlowActionDto.CentralizedGroupTicketParticipant> participants, Guid? requesterUserId, Guid? requesterApplicationId, DateTimeOffset? date = null);
    Task<string> IssueCentralizedGroupEmailTicketAsync(Guid documentGroupId, string operatorEmail, Guid? requesterUserId, Guid? requesterApplicationId, DateTimeOffset? date = null);

    bool IsCentralizedGroupTicket(string ticket);
    /// <summary>
    /// ensureValidity defaults to true, so skipping validation requires an explicit false.
    /// </summary>
    Task<FlowActionDto.CentralizedGroupFlowActionTicketDto> DecodeCentralizedGroupAsync(string ticket, bool ensureValidity = true);
    Task<string> IssueCentralizedGroupBatchTicketAsync(FlowActionDto.CentralizedGroupFlowActionTicketDto group, Guid userId, List<FlowActionDto.TicketAction> actions, bool digitalSignatureOnly);
    Task<string> IssueCentralizedGroupParticipantTicketAsync(DocumentParticipant participant, Guid documentId, FlowActionDto.CentralizedGroupFlowActionTicketDto group, bool digitalSignatureOnly);

    Task<string> IssueCentralizedParticipantTicketAsync(DocumentParticipant participant, FlowActionDto.CentralizedFlowActionTicketDto centralized, bool digitalSignatureOnly);
    bool IsCentralizedTicket(string ticket);
    /// <summary>
    /// This decoder's flag is named validateTimestamp, not ensureValidity as in the other decoders.
    /// </summary>
    Task<FlowActionDto.CentralizedFlowActionTicketDto> DecodeCentralizedAsync(string ticket, bool validateTimestamp = true);

    Task<FlowActionDto.FlowActionTicketDto> DecodeAsync(string ticket, bool ensureValidity = true);
    Task<FlowActionDto.BatchFlowActionTicketDto> DecodeBatchAsync(string ticket, bool ensureValidity = true);
    bool IsBatchActionTicket(string ticket);

    /// <summary>
    /// Takes the ticket and an optional flowActionId, and returns a flow action id with an optional
    /// rule user id.
    /// </summary>
    Task<(Guid flowActionId, Guid? ruleUserId)> DecodeFlowActionIdsFromTicketAsync(string ticket, Guid? flowActionId);

    Task<FlowActionDto.FlowActionTicketDto> DecodeFlowActionTicketForDocumentAsync(string ticket, Guid documentId);

    Task<FlowActionDto.FlowActionTicketDto> DecodeFlowActionTicketForFlowActionAsync(string ticket, Guid? flowActionId);

    /// <summary>
    /// Returns both the decoded ticket and a FlowAction chosen from the collection passed in;
    /// flowActionId is optional.
    /// </summary>
    Task<(FlowActionDto.FlowActionTicketDto ticket, FlowAction flowAction)> DecodeBatchForSignerAsync(string ticket, IEnumerable<FlowAction> flowActions, Guid? flowActionId = null);
}
