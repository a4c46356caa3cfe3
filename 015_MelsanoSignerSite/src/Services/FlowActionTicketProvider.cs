/*
 * Issues and decodes protected tickets that give a recipient, user or application access to one or
 * more flow actions on documents and document groups. Single-action tickets are protected into the
 * Tickets folder and carry no prefix. Batch, centralized-document and centralized-group tickets
 * are protected into the MultiTickets folder and start with a type prefix, so the matching
 * Is…Ticket check must pick the decoder. Every issued ticket expires a configured number of
 * minutes after its issue date. Decoding checks expiry and, for some tickets, rechecks the
 * database: a centralized operator must still operate the action, and group-scoped batch tickets
 * rebuild their action list from the group.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Encodes and decodes tickets to encapsulate user and document information for each action on a document group
/// </summary>
public class FlowActionTicketProvider : BaseTicketProvider, IFlowActionTicketProvider
{
    // Batch ticket prefix, also used for centralized participants tickets
    private const string BatchActionTicketPrefix = "batch-";

    // Centralized per-document ticket prefix (signing the whole centralized document)
    private const string CentralizedTicketPrefix = "central-";

    // Centralized document group ticket prefix (the group's link)
    private const string CentralizedGroupTicketPrefix = "group-";

    // Legacy multi ticket prefix, kept only so older tickets still decode
    private const string LegacyMultiActionTicketPrefix = "multi-";

    /// <summary>
    /// Supplies FlowActionTicketValidityMinutes, which sets the lifetime of every ticket issued
    /// here.
    /// </summary>
    private readonly AppGeneralConfig appGeneralConfig;

    /// <summary>
    /// Builds the API exceptions thrown for invalid, expired or unmatched tickets. The same
    /// instance is also passed to the base class.
    /// </summary>
    private readonly ExceptionBuilder exceptionBuilder;
    /// <summary>
    /// Used only by isStillOperatedAsync, to check that a centralized operator email still matches
    /// the stored signer, approver or rule user.
    /// </summary>
    private readonly AppDbContext dbContext;
    /// <summary>
    /// Finds the single document group behind a batch when it is issued, and the group's current
    /// actions for a user when a group-scoped batch is decoded.
    /// </summary>
    private readonly DocumentGroupRepository documentGroupRepository;

    /// <summary>
    /// Creates a new FlowActionTicketProvider
    /// </summary>
    /// <param name="dataProtectionProvider"></param>
    /// <param name="logger"></param>
    /// <param name="appGeneralConfig"></param>
    /// <param name="blobStorage"></param>
    /// <param name="exceptionBuilder"></param>
    public FlowActionTicketProvider(
        IDataProtectionProvider dataProtectionProvider,
        ILogger<FlowActionTicketProvider> logger,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IBlobStorage<BlobStorageFolders> blobStorage,
        ExceptionBuilder exceptionBuilder,
        AppDbContext dbContext,
        DocumentGroupRepository documentGroupRepository
        )
        : base(dataProtectionProvider, logger, blobStorage, exceptionBuilder)
    {
        // The options value is read once here, so the validity minutes come from the configuration
        // that was current when this provider was built.
        this.appGeneralConfig = appGeneralConfig.Value;
        this.exceptionBuilder = exceptionBuilder;
        this.dbContext = dbContext;
        this.documentGroupRepository = documentGroupRepository;
    }
    /// <summary>
    /// Gets the expiration date for the ticket based on the given issue date
    /// </summary>
    /// <param name="date">Ticket issue date, if null, current date is used</param>
    /// <returns></returns>
    private DateTimeOffset getExpirationDate(DateTimeOffset? date) => (date ?? DateTimeOffset.Now).AddMinutes(appGeneralConfig.FlowActionTicketValidityMinutes);

    /// <summary>
    /// Issue a ticket in the form of a GUID for an email flow action
    /// </summary>
    /// <param name="flowActionId"></param>
    /// <param name="recipientEmail"></param>
    /// <returns></returns>
    public Task<string> IssueEmailTicketAsync(Guid flowActionId, string recipientEmail, Guid? ruleUserId = default, DateTimeOffset? date = default)
    {
        // Only the email identity is set. The expiry is computed from the given issue date, or
        // from the current time when none is given; with a 60-minute validity, an issue date of
        // 10:00 gives 11:00.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = flowActionId,
            RecipientEmail = recipientEmail,
            RuleUserId = ruleUserId,
            ExpirationDate = getExpirationDate(date)
        };

        // The result is used as it stands, with no prefix, which is why DecodeAsync(string, bool)
        // can decode it directly and IsBatchActionTicket reports false for it.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }
    /// <summary>
    /// Issue a ticket in the form of a GUID for an application flow action
    /// </summary>
    /// <param name="flowActionId"></param>
    /// <param name="requesterApplicationId"></param>
    /// <returns></returns>
    public Task<string> IssueApplicationTicketAsync(Guid flowActionId, Guid requesterApplicationId, Guid? ruleUserId = default, DateTimeOffset? date = default)
    {
        // Identifies the requesting application instead of an email recipient. The other fields
        // match the email ticket.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = flowActionId,
            RequesterApplicationId = requesterApplicationId,
            RuleUserId = ruleUserId,
            ExpirationDate = getExpirationDate(date)
        };

        // Unprefixed, like every single-action ticket, and stored under the Tickets folder.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    /// <summary>
    /// Issue a ticket in the form of a GUID for a user flow action
    /// </summary>
    /// <param name="flowActionId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public Task<string> IssueUserTicketAsync(Guid flowActionId, Guid userId, Guid? ruleUserId = default, DateTimeOffset? date = default)
    {
        // Identifies the requesting user. The optional rule user narrows the ticket to that rule
        // user within the flow action.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = flowActionId,
            RequesterUserId = userId,
            RuleUserId = ruleUserId,
            ExpirationDate = getExpirationDate(date)
        };

        // Unprefixed and stored under the Tickets folder.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }
    /// <summary>
    /// Issue a ticket in the form of a GUID for an SMS flow action
    /// </summary>
    /// <param name="flowActionId"></param>
    /// <param name="recipientPhone"></param>
    /// <returns></returns>
    public Task<string> IssueSMSTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = default, DateTimeOffset? date = default)
    {
        // PhoneAuthenticationType records that the phone is reached by SMS. The WhatsApp ticket
        // differs only in this value.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = flowActionId,
            RecipientPhone = recipientPhone,
            PhoneAuthenticationType = TicketPhoneAuthenticationType.SMS,
            RuleUserId = ruleUserId,
            ExpirationDate = getExpirationDate(date)
        };

        // Unprefixed and stored under the Tickets folder.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    /// <summary>
    /// Issue a ticket in the form of a GUID for a WhatsApp flow action
    /// </summary>
    /// <param name="flowActionId"></param>
    /// <param name="recipientPhone"></param>
    /// <returns></returns>
    public Task<string> IssueWhatsappTicketAsync(Guid flowActionId, string recipientPhone, Guid? ruleUserId = default, DateTimeOffset? date = default)
    {
        // Same content as the SMS ticket, except that the phone channel is WhatsApp.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = flowActionId,
            RecipientPhone = recipientPhone,
            PhoneAuthenticationType = TicketPhoneAuthenticationType.Whatsapp,
            RuleUserId = ruleUserId,
            ExpirationDate = getExpirationDate(date)
        };

        // Unprefixed and stored under the Tickets folder.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    /// <summary>
    /// Issue a ticket to decode a list of flow actions sent via email
    /// </summary>
    /// <param name="flowActions"></param>
    /// <param name="recipientEmail"></param>
    /// <returns></returns>
    public async Task<string> IssueBatchActionInEmailTicketAsync(List<TicketAction> flowActions, string recipientEmail, Guid userId, DateTimeOffset? date = default, bool scopeToDocumentGroup = false)
    {
        // Scoping is looked up only when asked for. When it gives a group id, DecodeBatchAsync
        // later replaces FlowActions with the group's current actions for userId, so the list
        // stored here only marks which actions were issued.
        BatchFlowActionTicketDto data = new BatchFlowActionTicketDto
        {
            UserId = userId,
            FlowActions = flowActions,
            DocumentGroupId = scopeToDocumentGroup ? await selectSingleDocumentGroupAsync(flowActions) : null,
            RecipientEmail = recipientEmail,
            ExpirationDate = getExpirationDate(date)
        };

        // Batch tickets are protected under MultiTickets, not Tickets. Decoders must use the same
        // folder, so the prefix must be removed before the payload is decoded.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        // The "batch-" prefix lets getBatchActionTicketPrefix recognise the ticket.
        // DecodeBatchAsync removes it before decoding.
        return BatchActionTicketPrefix + dataEncoded;
    }
    /// <summary>
    /// Returns a group id only when exactly one group contains every document of the actions. For
    /// example, documents A and B both belonging only to group G give G. If they also belong to
    /// group H, or to no common group, the result is null and the batch ticket stays unscoped.
    /// </summary>
    private async Task<Guid?> selectSingleDocumentGroupAsync(List<TicketAction> flowActions)
    {
        // One document id is taken per action, so several actions on one document repeat its id in
        // the list.
        List<Guid> groupIds = await documentGroupRepository.SelectGroupsContainingAllAsync(flowActions.ConvertAll(a => a.DocumentId));

        // Zero or several matching groups both give null.
        return groupIds.Count == 1 ? groupIds[0] : null;
    }

    /// <summary>
    /// Issue a single link ticket for the whole centralized document via email.
    /// </summary>
    public async Task<string> IssueCentralizedEmailTicketAsync(Guid documentId, string recipientEmail, DateTimeOffset? date = default)
    {
        // Covers the whole centralized document for one email recipient. No participants or
        // requester are stored, so IssueCentralizedParticipantTicketAsync later gets null
        // generator ids from it.
        CentralizedFlowActionTicketDto data = new CentralizedFlowActionTicketDto
        {
            DocumentId = documentId,
            RecipientEmail = recipientEmail,
            ExpirationDate = getExpirationDate(date)
        };

        // Stored under MultiTickets, which is the folder DecodeCentralizedAsync reads.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        // The "central-" prefix is the only mark that IsCentralizedTicket and
        // DecodeCentralizedAsync check.
        return CentralizedTicketPrefix + dataEncoded;
    }

    /// <summary>
    /// Issue a single link ticket for a whole centralized document, carrying its participants.
    /// </summary>
    public async Task<string> IssueCentralizedSingleLinkTicketAsync(
        Guid documentId,
        List<CentralizedTicketParticipant> participants,
        Guid? requesterUserId,
        Guid? requesterApplicationId,
        DateTimeOffset? date = default)
    {
        // Carries the participant list and who generated the link, instead of a recipient email.
        // The per-participant tickets issued from this payload copy the requester ids into their
        // CentralizedOrigin.
        var data = new CentralizedFlowActionTicketDto
        {
            DocumentId = documentId,
            Participants = participants,
            RequesterUserId = requesterUserId,
            RequesterApplicationId = requesterApplicationId,
            ExpirationDate = getExpirationDate(date)
        };

        // Stored under MultiTickets and prefixed like the email variant, so both are decoded by
        // DecodeCentralizedAsync.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        return CentralizedTicketPrefix + dataEncoded;
    }

    /// <summary>
    /// Issue a single link ticket for a whole centralized document group. It stands for the group
    /// itself, from which the group is decoded and each participant ticket issued on demand.
    /// </summary>
    public async Task<string> IssueCentralizedGroupLinkTicketAsync(
        Guid documentGroupId,
        List<CentralizedGroupTicketParticipant> participants,
        Guid? requesterUserId,
        Guid? requesterApplicationId,
        DateTimeOffset? date = default)
    {
        // The payload holds the group id and its participants. Participant tickets are issued
        // later from the decoded payload through IssueCentralizedGroupBatchTicketAsync or
        // IssueCentralizedGroupParticipantTicketAsync.
        var data = new CentralizedGroupFlowActionTicketDto
        {
            DocumentGroupId = documentGroupId,
            Participants = participants,
            RequesterUserId = requesterUserId,
            RequesterApplicationId = requesterApplicationId,
            ExpirationDate = getExpirationDate(date)
        };

        // Stored under MultiTickets, which DecodeCentralizedGroupAsync reads.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        return CentralizedGroupTicketPrefix + dataEncoded;
    }

    /// <summary>
    /// Issue the centralized group email ticket, which stands for the document group as a whole.
    /// It carries no participant set, since the acting participant is the one identified by the
    /// recipient email.
    /// </summary>
    public async Task<string> IssueCentralizedGroupEmailTicketAsync(
        Guid documentGroupId,
        string operatorEmail,
        Guid? requesterUserId,
        Guid? requesterApplicationId,
        DateTimeOffset? date = default)
    {
        // The operator email is stored as RecipientEmail. Tickets derived from this payload copy
        // it into CentralizedOrigin.OperatorEmail unless the payload is a single link, and
        // DecodeAsync then requires that operator to still be assigned.
        var data = new CentralizedGroupFlowActionTicketDto
        {
            DocumentGroupId = documentGroupId,
            RecipientEmail = operatorEmail,
            RequesterUserId = requesterUserId,
            RequesterApplicationId = requesterApplicationId,
            ExpirationDate = getExpirationDate(date)
        };

        // Shares the "group-" prefix with the group link ticket, so one decoder handles both.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        return CentralizedGroupTicketPrefix + dataEncoded;
    }

    /// <summary>
    /// Whether the ticket is a centralized document group ticket
    /// </summary>
    public bool IsCentralizedGroupTicket(string ticket)
        => ticket?.Trim().StartsWith(CentralizedGroupTicketPrefix, StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>
    /// Decodes a centralized document group ticket into its payload (see
    /// <see cref="DecodeBatchAsync(string, bool)"/> for the batch counterpart).
    /// </summary>
    public async Task<CentralizedGroupFlowActionTicketDto> DecodeCentralizedGroupAsync(string ticket, bool ensureValidity = true)
    {
        // The ticket is trimmed once and the trimmed value is used for the prefix check, the
        // length check and the slice, so surrounding whitespace is accepted. A null ticket stays
        // null and fails the check below.
        string ticketValue = ticket?.Trim();

        // A ticket that is only the prefix, such as "group-", is rejected here instead of being
        // sent to the decoder with an empty payload. Null or non-group tickets are rejected first
        // by the short-circuit, so Length is never read on null.
        if (!IsCentralizedGroupTicket(ticketValue) || ticketValue.Length == CentralizedGroupTicketPrefix.Length)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketIsNotValid);

        // The prefix match ignores case, but the slice removes by length, so "GROUP-abc" also
        // leaves "abc".
        string encoded = ticketValue[CentralizedGroupTicketPrefix.Length..];

        // Must use MultiTickets, the folder the group tickets were protected into.
        CentralizedGroupFlowActionTicketDto data = await DecodeAsync<CentralizedGroupFlowActionTicketDto>(encoded, BlobStorageFolders.MultiTickets);

        // Expiry is skipped when ensureValidity is false. This lets callers read an expired
        // payload, and no operator check is made on group tickets.
        if (ensureValidity && data.IsExpired)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketHasExpired);

        return data;
    }

    /// <summary>
    /// Issues the batch ticket of a group participant, covering the given flow actions of the
    /// participant. The ticket carries the centralized origin of the group.
    /// </summary>
    public async Task<string> IssueCentralizedGroupBatchTicketAsync(
        CentralizedGroupFlowActionTicketDto group,
        Guid userId,
        List<TicketAction> actions,
        bool digitalSignatureOnly)
    {
        // No issue date is passed, so the participant's window starts now and is then capped by
        // the group's expiry below.
        DateTimeOffset expirationDate = getExpirationDate(default);

        // DigitalSignatureOnly is true or null, never false, so a false request leaves the flag
        // unset. OperatorEmail is dropped for single-link groups, which means DecodeAsync runs its
        // operator check only on tickets that came from an email group ticket.
        BatchFlowActionTicketDto data = new BatchFlowActionTicketDto
        {
            UserId = userId,
            FlowActions = actions,
            DigitalSignatureOnly = digitalSignatureOnly ? true : default(bool?),
            CentralizedOrigin = new CentralizedTicketOrigin
            {
                OperatorEmail = group.IsSingleLink ? null : group.RecipientEmail,
                GeneratedByUserId = group.RequesterUserId,
                GeneratedByApplicationId = group.RequesterApplicationId
            },
            // Never outlives the group's own validity
            ExpirationDate = group.ExpirationDate is not null && group.ExpirationDate < expirationDate
                ? group.ExpirationDate
                : expirationDate
        };

        // Returned with the "batch-" prefix, so this ticket goes through DecodeBatchAsync like any
        // batch ticket. It has no DocumentGroupId, so its action list is used as issued.
        string dataEncoded = await ProtectAsync(data, BlobStorageFolders.MultiTickets);

        return BatchActionTicketPrefix + dataEncoded;
    }

    /// <summary>
    /// Issues the on-demand ticket of a group participant for one of their flow actions.
    /// It is a standard participant ticket, marked with the centralized origin of the group.
    /// </summary>
    public Task<string> IssueCentralizedGroupParticipantTicketAsync(
        DocumentParticipant participant,
        Guid documentId,
        CentralizedGroupFlowActionTicketDto group,
        bool digitalSignatureOnly)
    {
        // The on-demand ticket expires no later than the group. For example, if the group expires
        // at 10:30 and now plus validity is 11:00, the ticket gets 10:30; if the group has no
        // expiry, it gets 11:00.
        DateTimeOffset expirationDate = getExpirationDate(default);

        // participant.FlowAction must be loaded, since its Id is read here. DocumentId is recorded
        // in the origin because a group spans several documents.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = participant.FlowAction.Id,
            RuleUserId = participant.RuleUserId,
            DigitalSignatureOnly = digitalSignatureOnly ? true : default(bool?),
            CentralizedOrigin = new CentralizedTicketOrigin
            {
                DocumentId = documentId,
                OperatorEmail = group.IsSingleLink ? null : group.RecipientEmail,
                GeneratedByUserId = group.RequesterUserId,
                GeneratedByApplicationId = group.RequesterApplicationId
            },
            // Never outlives the group's own validity
            ExpirationDate = group.ExpirationDate is not null && group.ExpirationDate < expirationDate
                ? group.ExpirationDate
                : expirationDate
        };

        // Unprefixed and stored under Tickets, so it is decoded by DecodeAsync(string, bool),
        // which applies the operator check when OperatorEmail is set.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    /// <summary>
    /// Issues the on-demand ticket of a participant for their flow action in a centralized
    /// document (see <see cref="CentralizedTicketOrigin"/>).
    /// </summary>
    public Task<string> IssueCentralizedParticipantTicketAsync(
        DocumentParticipant participant,
        CentralizedFlowActionTicketDto centralized,
        bool digitalSignatureOnly)
    {
        // Same capping as the group variant, but against the centralized document's expiry.
        DateTimeOffset expirationDate = getExpirationDate(default);

        // The origin takes its DocumentId from the decoded centralized payload, not from the
        // participant.
        FlowActionTicketDto data = new FlowActionTicketDto
        {
            FlowActionId = participant.FlowAction.Id,
            RuleUserId = participant.RuleUserId,
            DigitalSignatureOnly = digitalSignatureOnly ? true : default(bool?),
            CentralizedOrigin = new CentralizedTicketOrigin
            {
                DocumentId = centralized.DocumentId,
                OperatorEmail = centralized.IsSingleLink ? null : centralized.RecipientEmail,
                GeneratedByUserId = centralized.RequesterUserId,
                GeneratedByApplicationId = centralized.RequesterApplicationId
            },
            // Never outlives the centralized document's own validity
            ExpirationDate = centralized.ExpirationDate is not null && centralized.ExpirationDate < expirationDate
                ? centralized.ExpirationDate
                : expirationDate
        };

        // Stored as a plain single-action ticket, without a prefix.
        return ProtectAsync(data, BlobStorageFolders.Tickets);
    }

    /// <summary>
    /// Whether the ticket is a centralized document ticket
    /// </summary>
    public bool IsCentralizedTicket(string ticket)
        => ticket?.Trim().StartsWith(CentralizedTicketPrefix, StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>
    /// Decodes a centralized document ticket into its payload (see <see cref="DecodeBatchAsync(string, bool)"/>
    /// for the batch counterpart).
    /// </summary>
    public async Task<CentralizedFlowActionTicketDto> DecodeCentralizedAsync(string ticket, bool validateTimestamp = true)
    {
        // The null-conditional inside IsCentralizedTicket rejects null before ticket.Trim() runs.
        // A bare "central-" prefix is rejected as invalid.
        if (!IsCentralizedTicket(ticket) || ticket.Trim().Length == CentralizedTicketPrefix.Length)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketIsNotValid);

        // Trimming again here gives the same string the checks above used, so the slice lines up
        // with the prefix.
        string encoded = ticket.Trim()[CentralizedTicketPrefix.Length..];

        // Decoded from MultiTickets, where both centralized issue methods store their payloads.
        CentralizedFlowActionTicketDto data = await DecodeAsync<CentralizedFlowActionTicketDto>(encoded, BlobStorageFolders.MultiTickets);

        // Only expiry is checked here. The operator check applies to the participant tickets
        // derived from this payload, when they are decoded by DecodeAsync.
        if (validateTimestamp && data.IsExpired)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketHasExpired);

        return data;
    }

    /// <summary>
    /// Whether the ticket is for the decoding of a batch
    /// </summary>
    /// <param name="ticket"></param>
    /// <returns></returns>
    public bool IsBatchActionTicket(string ticket) => getBatchActionTicketPrefix(ticket) is not null;

    /// <summary>
    /// Gets the matching batch ticket prefix from a ticket value, or null when the ticket is not a batch action ticket
    /// </summary>
    /// <param name="ticket"></param>
    /// <returns></returns>
    private static string getBatchActionTicketPrefix(string ticket)
    {
        // Whitespace is trimmed before matching, so a ticket with leading spaces is still
        // recognised, matching how DecodeBatchAsync trims before slicing.
        string ticketValue = ticket?.Trim();

        // Null input means "not a batch ticket" rather than an error. DecodeBatchAsync rejects
        // null and blank input itself.
        if (ticketValue is null)
            return null;

        // Matching ignores case. The constant is returned, not the matched text, so callers strip
        // by its length.
        if (ticketValue.StartsWith(BatchActionTicketPrefix, StringComparison.OrdinalIgnoreCase))
            return BatchActionTicketPrefix;

        // Older "multi-" tickets are still treated as batch tickets and decoded with the same
        // payload type and folder.
        if (ticketValue.StartsWith(LegacyMultiActionTicketPrefix, StringComparison.OrdinalIgnoreCase))
            return LegacyMultiActionTicketPrefix;

        return null;
    }

    /// <summary>
    /// Decodes a base64 encoded flow action ticket
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="ensureValidity">Whether to allow expired tickets or not</param>
    /// <returns></returns>
    public async Task<FlowActionTicketDto> DecodeAsync(string ticket, bool ensureValidity = true)
    {
        // The ticket is passed as it stands, with no prefix handling. Only unprefixed
        // single-action tickets from the Tickets folder are expected here.
        FlowActionTicketDto data = await DecodeAsync<FlowActionTicketDto>(ticket, BlobStorageFolders.Tickets);

        // Expiry is checked before the database lookup, so expired tickets never trigger the
        // operator queries.
        if (ensureValidity && data.IsExpired)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketHasExpired);

        // Tickets with a centralized operator only stand while that operator still operates the flow action
        if (data.CentralizedOrigin?.OperatorEmail is not null && !await isStillOperatedAsync(data))
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketIsNotValid);

        return data;
    }

    /// <summary>
    /// Whether the flow action (or its rule user, when the ticket has one) still has the ticket's
    /// operator email as its operator.
    /// </summary>
    private async Task<bool> isStillOperatedAsync(FlowActionTicketDto data)
    {
        // Reached only from DecodeAsync, after it has checked that CentralizedOrigin and its
        // OperatorEmail are non-null.
        string operatorEmail = data.CentralizedOrigin.OperatorEmail;

        // A ticket with a rule user is matched against rule-user rows by RuleUserId. Otherwise the
        // flow action itself is matched by FlowActionId. The two branches never mix.
        if (data.RuleUserId is not null)
        {
            // The sign rule users are queried first. The approver rule users are queried only when
            // no sign rule user matches, since || short-circuits.
            return await dbContext.SignRuleUsers.AnyAsync(u => u.Id == data.RuleUserId && u.OperatorEmail == operatorEmail)
                || await dbContext.ApproverRuleUsers.AnyAsync(u => u.Id == data.RuleUserId && u.OperatorEmail == operatorEmail);
        }

        // A flow action id is accepted if a signer or an approver with that id still has the same
        // operator email. A changed or cleared operator makes every earlier ticket for it invalid.
        return await dbContext.Signers.AnyAsync(s => s.Id == data.FlowActionId && s.OperatorEmail == operatorEmail)
            || await dbContext.Approvers.AnyAsync(a => a.Id == data.FlowActionId && a.OperatorEmail == operatorEmail);
    }

    /// <summary>
    /// Decodes a base64 encoded multi flow action ticket
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="ensureValidity">Whether to allow expired tickets or not</param>
    /// <returns></returns>
    public async Task<BatchFlowActionTicketDto> DecodeBatchAsync(string ticket, bool ensureValidity = true)
    {
        // Null, empty and whitespace-only tickets are rejected up front, unlike the centralized
        // decoders, which rely on the prefix check.
        if (string.IsNullOrWhiteSpace(ticket))
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketIsNotValid);

        // The trimmed value is kept so the slice below matches the position the prefix was found
        // at.
        ticket = ticket.Trim();

        // Either "batch-" or the legacy "multi-" is matched. A ticket with neither prefix is
        // decoded as it stands.
        string ticketPrefix = getBatchActionTicketPrefix(ticket);

        if (ticketPrefix is not null)
        {
            // The prefix is cut by length, so a case variant such as "BATCH-" is removed too.
            ticket = ticket[ticketPrefix.Length..];
        }

        // Both batch prefixes share the MultiTickets folder and the BatchFlowActionTicketDto
        // payload.
        BatchFlowActionTicketDto data = await DecodeAsync<BatchFlowActionTicketDto>(ticket, BlobStorageFolders.MultiTickets);

        if (ensureValidity && data.IsExpired)
            throw exceptionBuilder.Api(ErrorCodes.FlowActionTicketHasExpired);

        // Tickets scoped to a document group resolve their action list from the group at access time
        if (data.DocumentGroupId is not null)
        {
            // Replaces the stored list. Callers such as DecodeFlowActionTicketForFlowActionAsync
            // and DecodeBatchForSignerAsync therefore search the group's current actions, not the
            // list frozen at issue time.
            data.FlowActions = await selectGroupActionsProvenByTicketAsync(data);
        }

        return data;
    }

    /// <summary>
    /// Selects the group actions of the user proven by the ticket: the ones issued and the
    /// released ones whose email address is the ticket's recipient email.
    /// </summary>
    private async Task<List<TicketAction>> selectGroupActionsProvenByTicketAsync(BatchFlowActionTicketDto ticket)
    {
        // Membership relies on TicketAction equality, so an issued action is kept only if the
        // repository returns an equal value.
        HashSet<TicketAction> issued = ticket.FlowActions.ToHashSet();

        // Loads the group's current actions for the ticket's user, together with each action's
        // released flag and email address.
        List<GroupTicketAction> groupActions = await documentGroupRepository.SelectTicketActionsAsync(ticket.DocumentGroupId.Value, ticket.UserId);

        // && binds tighter than ||, so an action is kept if it was issued, or if it is released
        // and its email equals the recipient email ignoring case. An issued action that the
        // repository no longer returns is dropped.
        return groupActions
            .Where(a => issued.Contains(a.Action) || a.IsReleased && string.Equals(a.EmailAddress, ticket.RecipientEmail, StringComparison.OrdinalIgnoreCase))
            .Select(a => a.Action)
            .ToList();
    }

    /// <summary>
    /// Decodes the ticket and returns the flow action id of the ticket.
    /// If the ticket is for a multi flow action ticket, the flow action id is the flow action id of the found TicketAction item with the input "flowActionId" 
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="flowActionId"></param>
    /// <returns></returns>
    public async Task<(Guid flowActionId, Guid? ruleUserId)> DecodeFlowActionIdsFromTicketAsync(string ticket, Guid? flowActionId)
    {
        // Batch tickets, including the legacy "multi-" ones, need flowActionId to pick an entry.
        // Single tickets return their own ids without comparing them to flowActionId.
        if (IsBatchActionTicket(ticket))
        {
            BatchFlowActionTicketDto batchFlowAction = await DecodeBatchAsync(ticket);

            // A null flowActionId never equals an entry's id, so it always ends in
            // TicketFlowActionNotFound for batch tickets.
            TicketAction flowAction = batchFlowAction.FlowActions.FirstOrDefault(f => f.FlowActionId == flowActionId)
            ?? throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

            return (flowAction.FlowActionId, flowAction.RuleUserId);
        }

        // The single-ticket path also runs the expiry check and, for centralized operator tickets,
        // the operator check.
        FlowActionTicketDto flowActionData = await DecodeAsync(ticket);

        return (flowActionData.FlowActionId, flowActionData.RuleUserId);
    }

    /// <summary>
    /// Decodes the ticket and return the found <see cref="FlowActionTicketDto"/> 
    /// If the ticket is for a multi flow action ticket, the entry of the given document is used
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="documentId"></param>
    /// <returns></returns>
    public async Task<FlowActionTicketDto> DecodeFlowActionTicketForDocumentAsync(string ticket, Guid documentId)
    {
        // Single tickets are returned without checking that they belong to documentId. Only batch
        // entries are filtered by document.
        if (!IsBatchActionTicket(ticket))
        {
            return await DecodeAsync(ticket);
        }

        BatchFlowActionTicketDto batchFlowAction = await DecodeBatchAsync(ticket);

        // When several entries share the document, the first one in the ticket's order is used.
        TicketAction flowAction = batchFlowAction.FlowActions.FirstOrDefault(f => f.DocumentId == documentId)
            ?? throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

        // The entry's flow action and rule user are combined with the batch-level identity and
        // expiry to form a single-ticket DTO.
        return createDtoFromBatchEntry(batchFlowAction, flowAction);
    }


    /// <summary>
    /// Decodes the ticket and return the <see cref="FlowActionTicketDto"/> of the ticket. 
    /// If the ticket is for a multi flow action ticket, this method returns the FlowActionTicketDto created from the TicketAction entry found for the flow action id
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="flowActionId"></param>
    /// <returns></returns>
    /// <exception cref="ServiceException"></exception>
    public async Task<FlowActionTicketDto> DecodeFlowActionTicketForFlowActionAsync(string ticket, Guid? flowActionId)
    {
        // With a single ticket, a null flowActionId accepts whatever action the ticket holds, and
        // a given one must match exactly.
        if (!IsBatchActionTicket(ticket))
        {
            FlowActionTicketDto flowActionData = await DecodeAsync(ticket);

            // A mismatch is reported as the action not being found rather than as an invalid
            // ticket.
            if (flowActionId != null && flowActionId != flowActionData.FlowActionId)
                throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

            return flowActionData;
        }

        // Checked before decoding, so a batch ticket with no flowActionId fails without decoding
        // the ticket.
        if (flowActionId is null)
            throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

        BatchFlowActionTicketDto batchFlowAction = await DecodeBatchAsync(ticket);

        // Looks the action up in the decoded list, which for group-scoped tickets is the one
        // rebuilt from the group.
        TicketAction flowAction = batchFlowAction.FlowActions.FirstOrDefault(f => f.FlowActionId == flowActionId)
            ?? throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

        return createDtoFromBatchEntry(batchFlowAction, flowAction);
    }

    /// <summary>
    /// Decodes the ticket and returns the flow action data to be used by the signer.
    /// If the ticket is for a multi flow action ticket, this method also uses the input <see cref="FlowAction"/> entries
    /// to select the one that is found on the <see cref="BatchFlowActionTicketDto"/>
    /// </summary>
    /// <param name="ticket"></param>
    /// <param name="flowActionId">Optional id of the flow action to select</param>
    /// <param name="flowActions"></param>
    /// <returns></returns>
    public async Task<(FlowActionTicketDto ticket, FlowAction flowAction)> DecodeBatchForSignerAsync(string ticket, IEnumerable<FlowAction> flowActions, Guid? flowActionId = null)
    {
        // The ticket must be a batch ticket. The decoded action list may already have been rebuilt
        // from a document group.
        BatchFlowActionTicketDto batchFlowAction = await DecodeBatchAsync(ticket);

        // Only active signing actions held by the ticket are accepted
        HashSet<Guid> ticketFlowActionIds = batchFlowAction.FlowActions.Select(e => e.FlowActionId).ToHashSet();

        // Only Signer or SignRule entities are considered, and they must be Active, be held by the
        // ticket, and match flowActionId when one is given. The first match in the caller's
        // flowActions order wins.
        FlowAction flowAction = flowActions.Where(fa => fa is Entities.Signer || fa is Entities.SignRule)
            .FirstOrDefault(fa => fa.Status == ActionStatus.Active && ticketFlowActionIds.Contains(fa.Id) && (flowActionId is null || fa.Id == flowActionId))
            ?? throw exceptionBuilder.Api(ErrorCodes.TicketFlowActionNotFound);

        // Cannot fail, because the chosen action's id came from the same ticket entries.
        var flowActionTicket = batchFlowAction.FlowActions.First(fa => fa.FlowActionId == flowAction.Id);

        // The result carries the batch's expiry and identity together with this entry's ids.
        FlowActionTicketDto ticketDto = createDtoFromBatchEntry(batchFlowAction, flowActionTicket);

        return (ticketDto, flowAction);
    }

    /// <summary>
    /// Creates the DTO of a flow action ticket from the entry of a multi ticket
    /// </summary>
    /// <param name="batch"></param>
    /// <param name="entry"></param>
    /// <returns></returns>
    private FlowActionTicketDto createDtoFromBatchEntry(BatchFlowActionTicketDto batch, TicketAction entry)
        => new FlowActionTicketDto
        {
            FlowActionId = entry.FlowActionId,
            RuleUserId = entry.RuleUserId,
            RequesterUserId = batch.RequesterUserId,
            RecipientPhone = batch.RecipientPhone,
            RecipientEmail = batch.RecipientEmail,
            RequesterApplicationId = batch.RequesterApplicationId,
            PhoneAuthenticationType = batch.PhoneAuthenticationType,
            ExpirationDate = batch.ExpirationDate,
            DigitalSignatureOnly = batch.DigitalSignatureOnly,
            CentralizedOrigin = batch.CentralizedOrigin is null ? null : new CentralizedTicketOrigin
            {
                DocumentId = entry.DocumentId,
                OperatorEmail = batch.CentralizedOrigin.OperatorEmail,
                GeneratedByUserId = batch.CentralizedOrigin.GeneratedByUserId,
                GeneratedByApplicationId = batch.CentralizedOrigin.GeneratedByApplicationId
            }
        };

}
