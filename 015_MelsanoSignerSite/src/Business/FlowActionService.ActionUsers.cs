/*
 * Works out which person stands behind a flow action: a signer, an approver, or one member of a
 * sign rule or approver rule. It finds that person from entity data or from tickets, and checks or
 * matches them against a user, a certificate or the info in a request. Ticket paths decode the
 * ticket through flowActionTicketProvider, take the flow action from the given document or from
 * the repository, and branch on the concrete FlowAction subtype. Rule subtypes need a rule-user id
 * to pick the member. GetPublicActionUrlAsync normalizes the request info, walks the pending
 * steps, matches the person, issues a ticket and builds a localized link.
 */
using Melsano.Signer.Api;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business;

using Signer = Melsano.Signer.Site.Entities.Signer;

public partial class FlowActionService
{
    /// <summary>
    /// Reissues a notification from an existing centralized ticket. Every check reports
    /// InvalidTicket: the ticket must name a recipient email and not be a single link, the document
    /// must still be pending, and at least one participant selected by the ticket must still be
    /// actionable.
    /// </summary>
    private async Task refreshCentralizedTicketAsync(string oldTicket)
    {
        // Passing validateTimestamp false lets a ticket whose timestamp would otherwise be
        // rejected still be decoded here.
        var ticketData = await flowActionTicketProvider.DecodeCentralizedAsync(oldTicket, validateTimestamp: false);
        exception
            .Assert(!ticketData.IsSingleLink && !string.IsNullOrEmpty(ticketData.RecipientEmail), ErrorCodes.InvalidTicket);

        var doc = await documentRepository.SelectByIdAsync(ticketData.DocumentId);
        exception.Assert(doc.Status == DocumentStatus.Pending, ErrorCodes.InvalidTicket);
        exception.Assert(ticketData.Filter(DocumentParticipant.Of(doc)).Any(p => p.IsActionable), ErrorCodes.InvalidTicket);

        var newNotification = await notificationService.CreateCentralizedOperatorNotificationAsync(doc, ticketData.RecipientEmail);
        dbContext.Notifications.Add(newNotification);
        business.AddEvent(EventTypes.NotificationCreated, doc, ticketData.RecipientEmail);
        // Saving before Enqueue means the notification and its event are stored by the time the
        // job is queued.
        await dbContext.SaveChangesAsync();
        jobScheduler.Enqueue(newNotification);
    }

    /// <summary>
    /// Searches only the document's loaded FlowActions. An unknown id gives null, which the
    /// overload turns into FlowActionNotFound.
    /// </summary>
    public User GetActionUser(Document doc, Guid flowActionId, Guid? ruleUserId)
    {
        var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);
        return GetActionUser(flowAction, ruleUserId);
    }

    /// <summary>
    /// Signer and Approver carry their user directly and ignore ruleUserId. For rules, ruleUserId
    /// must equal a member's Id, not its UserId, or the rule-specific error is thrown. Any other
    /// subtype throws NotSupportedException.
    /// </summary>
    public User GetActionUser(FlowAction flowAction, Guid? ruleUserId)
    {
        if (flowAction == null)
            throw exception.Api(ErrorCodes.FlowActionNotFound);

        return flowAction switch
        {
            Signer signer => signer.User,
            Approver approver => approver.User,
            SignRule signRule => GetSignRuleUser(signRule, ruleUserId).User,
            ApproverRule approverRule => GetApproverRuleUser(approverRule, ruleUserId).User,
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}"),
        };
    }

    /// <summary>
    /// True for either kind of centralized ticket, the single-recipient kind or the group kind.
    /// </summary>
    public bool IsCentralizedTicket(string ticket)
    {
        return flowActionTicketProvider.IsCentralizedTicket(ticket) || flowActionTicketProvider.IsCentralizedGroupTicket(ticket);
    }

    /// <summary>
    /// A batch ticket carries the user id itself, so no flow action is resolved for it. Every other
    /// ticket is decoded and resolved through its flow action.
    /// </summary>
    public async Task<User> GetActionUserFromTicketAsync(
        string ticket,
        Document document = null)
    {
        if(flowActionTicketProvider.IsBatchActionTicket(ticket))
        {
            var multiActionTicketData = await flowActionTicketProvider.DecodeBatchAsync(ticket);
            var batchuser = await userRepository.SelectByIdAsync(multiActionTicketData.UserId);
            // A batch ticket whose user id matches no stored user throws UserNotFound, carrying
            // that id.
            return batchuser ?? throw exception.Api(ErrorCodes.UserNotFound, new { multiActionTicketData.UserId });
        }

        var ticketData = await flowActionTicketProvider.DecodeAsync(ticket);
        return await GetActionUserFromTicketDataAsync(ticketData, document);
    }

    /// <summary>
    /// With a document given, the action is looked up in its in-memory FlowActions and no query is
    /// made. An id belonging to another document then yields FlowActionNotFound.
    /// </summary>
    public async Task<User> GetActionUserFromTicketDataAsync(FlowActionTicketDto dto, Document document = null)
    {
        FlowAction flowAction;
        if (document == null)
            flowAction = await flowActionRepository.SelectByIdAsync(dto.FlowActionId);
        else
            flowAction = document.FlowActions.FirstOrDefault(fa => fa.Id == dto.FlowActionId);

        return GetActionUser(flowAction, dto.RuleUserId);
    }

    public async Task<(FlowActionTicketDto, User)> DecodeActionTicketForDocumentAsync(string ticket, Document document)
    {
        // The decoder receives the document id with the ticket, and the user is then resolved from
        // this same document's actions.
        var dto = await flowActionTicketProvider.DecodeFlowActionTicketForDocumentAsync(ticket, document.Id);
        var user = await GetActionUserFromTicketDataAsync(dto, document);

        return (dto, user);
    }

    /// <summary>
    /// Only signing steps carry a phone; Approver and ApproverRule return null. A SignRule member
    /// is chosen by its rule-user Id.
    /// </summary>
    public string GetActionPhone(FlowAction flowAction, Guid? ruleUserId)
    {
        if (flowAction == null)
            throw exception.Api(ErrorCodes.FlowActionNotFound);

        return flowAction switch
        {
            Signer signer => signer.Phone,
            SignRule signRule => GetSignRuleUser(signRule, ruleUserId).Phone,
            Approver _ => null,
            ApproverRule _ => null,
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}"),
        };
    }

    /// <summary>
    /// Same result as GetActionPhone, except a SignRule member is found by its UserId instead of
    /// its rule-user Id.
    /// </summary>
    public string GetActionPhoneWithUserId(FlowAction flowAction, Guid userId)
    {
        if (flowAction == null)
            throw exception.Api(ErrorCodes.FlowActionNotFound);

        return flowAction switch
        {
            Signer signer => signer.Phone,
            SignRule signRule => GetSignRuleUserByUserId(signRule, userId).Phone,
            Approver _ => null,
            ApproverRule _ => null,
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}"),
        };
    }

    public SignRuleUser GetSignRuleUser(SignRule signRule, Guid? ruleUserId)
    {
        // The first member whose Id equals ruleUserId is returned. No match, including a null
        // ruleUserId against set Ids, throws SignRuleUserNotFound.
        var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.Id == ruleUserId);
        if (signRuleUser == null)
            throw exception.Api(ErrorCodes.SignRuleUserNotFound);

        return signRuleUser;
    }

    public string GetSignRuleUserEmail(SignRule signRule, Guid? ruleUserId)
    {
        var signRuleUser = GetSignRuleUser(signRule, ruleUserId);
        // The member's own address comes first, then its linked user's. The result is null if
        // neither exists.
        return signRuleUser.EmailAddress ?? signRuleUser.User?.EmailAddress;
    }

    public SignRuleUser GetSignRuleUserByUserId(SignRule signRule, Guid userId)
    {
        // Matches on UserId, so a member without a linked user id cannot be found this way.
        var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == userId);
        if (signRuleUser == null)
            throw exception.Api(ErrorCodes.SignRuleUserNotFound);

        return signRuleUser;
    }

    /// <summary>
    /// Unlike the sign-rule lookup, a missing member reports UserNotAllowedToApproveInThisDocument
    /// instead of a not-found code.
    /// </summary>
    public ApproverRuleUser GetApproverRuleUser(ApproverRule approverRule, Guid? ruleUserId)
    {
        var ruleUser = approverRule.ApproverRuleUsers.FirstOrDefault(sru => sru.Id == ruleUserId);
        if (ruleUser == null)
            throw exception.Api(ErrorCodes.UserNotAllowedToApproveInThisDocument);

        return ruleUser;
    }

    public string GetApproverRuleUserEmail(ApproverRule approverRule, Guid? ruleUserId)
    {
        var approver = GetApproverRuleUser(approverRule, ruleUserId);
        return approver.EmailAddress ?? approver.User?.EmailAddress;
    }

    public string GetActionEmailAddress(FlowAction flowAction, Guid? ruleUserId)
    {
        if (flowAction == null)
            throw exception.Api(ErrorCodes.FlowActionNotFound);

        // For direct signers and approvers, the email stored on the action takes precedence over
        // the linked user's address.
        return flowAction switch
        {
            Signer signer => signer.EmailAddress ?? signer.User.EmailAddress,
            SignRule signRule => GetSignRuleUserEmail(signRule, ruleUserId),
            Approver approver => approver.EmailAddress ?? approver.User.EmailAddress,
            ApproverRule approverRule => GetApproverRuleUserEmail(approverRule, ruleUserId),
            _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}"),
        };
    }

    /// <summary>
    /// Throws unless the user is the one assigned and the step still waits on them. A wrong user
    /// always gives UserNotAllowedToSignThisDocument, approval steps included. A step that is not
    /// pending gives FlowActionIsNotPending for signing and FlowActionIsNotPendingApproval for
    /// approval.
    /// </summary>
    public void ValidateIsPendingForUser(FlowAction flowAction, User user)
    {
        switch (flowAction)
        {
            case Signer signer:
                if (user.Id != signer.UserId)
                    throw exception.Api(ErrorCodes.UserNotAllowedToSignThisDocument, new { user.Id });
                if (signer.Status != ActionStatus.Pending)
                    throw exception.Api(ErrorCodes.FlowActionIsNotPending);
                break;
            // The rule as a whole being Pending is not enough; this member must also not have
            // signed or refused already.
            case SignRule signRule:
                var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == user.Id);
                if (signRuleUser == null)
                    throw exception.Api(ErrorCodes.UserNotAllowedToSignThisDocument, new { user.Id });
                if (signRule.Status != ActionStatus.Pending || signRuleUser.SignatureDate.HasValue || signRuleUser.RefusalDate.HasValue)
                    throw exception.Api(ErrorCodes.FlowActionIsNotPending);
                break;
            // Approvers are checked like signers, by comparing UserId with the user's Id.
            case Approver approver:
                if (user.Id != approver.UserId)
                    throw exception.Api(ErrorCodes.UserNotAllowedToSignThisDocument, new { user.Id });
                if (approver.Status != ActionStatus.Pending)
                    throw exception.Api(ErrorCodes.FlowActionIsNotPendingApproval);
                break;
            // As with sign rules, the rule being pending is not enough: this member must also not
            // have approved or refused yet.
            case ApproverRule approverRule:
                var ruleUser = approverRule.ApproverRuleUsers.FirstOrDefault(ruleUser => ruleUser.UserId == user.Id) ?? throw exception.Api(ErrorCodes.UserNotAllowedToSignThisDocument, new { user.Id });
                if (approverRule.Status != ActionStatus.Pending || ruleUser.IsApproved || ruleUser.IsRefused)
                    throw exception.Api(ErrorCodes.FlowActionIsNotPendingApproval);
                break;
            default:
                // Reached for any FlowAction subtype other than the four handled above.
                throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
        }
    }

    /// <summary>
    /// The identifier is read from the certificate by a handler chosen from the certificate itself.
    /// A non-empty info identifier decides the match alone. Otherwise the email must be non-empty
    /// and equal the certificate email, ignoring case. Empty identifier and empty email always give
    /// false.
    /// </summary>
    public bool MatchUserByInfo(Melsano.Pki.PKCertificate certificate, IActionInfo info)
    {
        var handler = identifierHandlerProvider.InferFromCertificate(certificate);
        var identifier = handler.GetIdentifierFromPkCertificate(certificate);

        if (!string.IsNullOrEmpty(info.Identifier))
            return info.Identifier == identifier;
        else
            return !string.IsNullOrEmpty(info.EmailAddress) && info.EmailAddress.Equals(certificate.EmailAddress, StringComparison.InvariantCultureIgnoreCase);
    }

    public bool MatchUserByInfo(Signer signer, IActionInfo info)
    {
        // Uses the user's default identifier, or null if it has none, and the action's email with
        // the user's address as fallback. The same pattern repeats for the three overloads below.
        return MatchUserByInfo(signer.User.GetDefaultIdentifier()?.Value, signer.EmailAddress ?? signer.User.EmailAddress, info);
    }

    public bool MatchUserByInfo(Approver approver, IActionInfo info)
    {
        return MatchUserByInfo(approver.User.GetDefaultIdentifier()?.Value, approver.EmailAddress ?? approver.User.EmailAddress, info);
    }

    public bool MatchUserByInfo(SignRuleUser sru, IActionInfo info)
    {
        return MatchUserByInfo(sru.User.GetDefaultIdentifier()?.Value, sru.EmailAddress ?? sru.User.EmailAddress, info);
    }

    public bool MatchUserByInfo(ApproverRuleUser aru, IActionInfo info)
    {
        return MatchUserByInfo(aru.User.GetDefaultIdentifier()?.Value, aru.EmailAddress ?? aru.User.EmailAddress, info);
    }

    /// <summary>
    /// Example: with info Identifier "X" and EmailAddress "e", both must equal the stored values
    /// exactly. With only "X", the identifier alone decides. Email comparison here is ordinal and
    /// case-sensitive, unlike the certificate overload. Info with both fields empty never matches.
    /// </summary>
    public bool MatchUserByInfo(string identifier, string email, IActionInfo info)
    {
        if (!string.IsNullOrEmpty(info.Identifier))
        {
            if (!string.IsNullOrEmpty(info.EmailAddress))
                return info.Identifier == identifier && info.EmailAddress == email;
            else
                return info.Identifier == identifier;
        }
        else
        {
            return !string.IsNullOrEmpty(info.EmailAddress) && info.EmailAddress == email;
        }
    }

    /// <summary>
    /// Mutates info in place: a null email becomes empty, and the identifier is normalized by the
    /// default handler, with null treated as empty. An identifier the handler rejects is recorded
    /// as a model error on Identifier before EnsureValidModel runs.
    /// </summary>
    public void ValidateNormalizeActionInfo(IActionInfo info)
    {
        info.EmailAddress ??= string.Empty;
        var handler = identifierHandlerProvider.GetHandler();
        info.Identifier = handler.NormalizeIdentifier(info.Identifier ?? string.Empty);
        if (!handler.IsValid(info.Identifier))
        {
            business.AddModelError("Identifier", $"{handler.Name} is not valid");
        }
        business.EnsureValidModel();
    }

    /// <summary>
    /// M&eacute;todo para gerar URL p&uacute;blica de assinatura. Entende o fluxo de aprova&ccedil;&atilde;o de regra de assinatura.<br/>
    /// Depende dos m&eacute;todos .GetNotificationLanguage() das entidades Signer, Approver, SignRule e ApproverRule.
    /// </summary>
    /// <param name="doc">Documento assinado</param>
    /// <param name="request">Dados do fluxo para gerar URL p&uacute;blica de assinatura</param>
    public async Task<string> GetPublicActionUrlAsync(Document doc, ActionUrlRequest request)
    {
        // Runs first so that the matching below sees the normalized identifier and a non-null
        // email.
        ValidateNormalizeActionInfo(request);
        var application = business.ApplicationAgent();

        // Only pending steps can yield a link; a FlowActionId narrows this to one step.
        var activeFlowActions = doc.FlowActions.Where(fa => fa.Status == ActionStatus.Pending);
        if (request.FlowActionId != null)
            activeFlowActions = activeFlowActions.Where(fa => fa.Id == request.FlowActionId.Value);

        // The first pending step whose person matches the request wins; later matches are not
        // considered.
        foreach (var action in activeFlowActions)
        {
            switch (action)
            {
                case Signer signer:
                    if (!MatchUserByInfo(signer, request))
                        continue;

                    // RequireEmailAuthentication picks a user ticket instead of an application
                    // ticket. Approval steps below always receive application tickets.
                    var ticket = await (request.RequireEmailAuthentication ?
                        flowActionTicketProvider.IssueUserTicketAsync(signer.Id, application.Id) :
                        flowActionTicketProvider.IssueApplicationTicketAsync(signer.Id, application.Id));

                    // The link's culture comes from the signer's notification language.
                    return mailFormatter.AppendCulture(mailFormatter.GetPublicSignatureUri(doc.Key, ticket), signer.GetNotificationLanguage()).AbsoluteUri;
                case Approver approver:
                    if (!MatchUserByInfo(approver, request))
                        continue;

                    var approverTicket = await flowActionTicketProvider.IssueApplicationTicketAsync(approver.Id, application.Id);
                    return mailFormatter.AppendCulture(mailFormatter.GetPublicApprovalUri(doc.Key, approverTicket), approver.GetNotificationLanguage()).AbsoluteUri;
                case SignRule signRule:
                    // Only members who have neither signed nor refused are candidates, and the
                    // first of them that matches gets the link.
                    var signRuleUsers = signRule.SignRuleUsers.Where(sru => !sru.SignatureDate.HasValue && !sru.RefusalDate.HasValue);
                    foreach (var user in signRuleUsers)
                    {
                        if (!MatchUserByInfo(user, request))
                            continue;

                        var ruleTicket = await (request.RequireEmailAuthentication ?
                            flowActionTicketProvider.IssueUserTicketAsync(signRule.Id, application.Id, user.Id) :
                            flowActionTicketProvider.IssueApplicationTicketAsync(signRule.Id, application.Id, user.Id));

                        // The language is looked up for this member by its rule-user id.
                        return mailFormatter.AppendCulture(mailFormatter.GetPublicSignatureUri(doc.Key, ruleTicket), signRule.GetNotificationLanguage(user.Id)).AbsoluteUri;
                    }
                    // Leaves the switch only, so the outer loop moves on to the next pending step.
                    break;
                case ApproverRule approverRule:
                    // Members who already approved or refused are skipped, mirroring the sign-rule
                    // filter.
                    var ruleUsers = approverRule.ApproverRuleUsers.Where(aru => !aru.IsApproved && !aru.IsRefused);
                    foreach (var user in ruleUsers)
                    {
                        if (!MatchUserByInfo(user, request))
                            continue;

                        var ruleTicket = await flowActionTicketProvider.IssueApplicationTicketAsync(approverRule.Id, application.Id, user.Id);
                        return mailFormatter.AppendCulture(mailFormatter.GetPublicApprovalUri(doc.Key, ruleTicket), approverRule.GetNotificationLanguage(user.Id)).AbsoluteUri;
                    }
                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {action.GetType()}");
            }
        }

        // Reached when no pending step, or step member, matched. The error carries the document id
        // and the request's identifier and email.
        throw exception.Api(ErrorCodes.PendingFlowActionByNotFound, new { DocumentId = doc.Id, request.Identifier, request.EmailAddress });
    }

    /// <summary>
    /// Replaces every "?" in the URL, not just the first. For example, ".../sign?t=1" becomes
    /// ".../sign-embedded?t=1". A URL with no "?" comes back unchanged.
    /// </summary>
    public string GetEmbeddedActionUrl(string actionUrl)
    {
        return actionUrl.Replace("?", "-embedded?");
    }
}
