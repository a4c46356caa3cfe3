/*
 * Approves a flow action, moves the document's flow forward, and builds the public view that a
 * ticket holder sees. ApproveAsync checks the request, stamps the initials marks and completes the
 * action. It then hands off to updateDocumentFlowAsync, which either makes the next step pending,
 * refuses the document, or concludes it through concludeDocumentFlowAsync and
 * concludeDocumentAsync. RecalculateDocumentStatus works out the status again from the action
 * statuses alone, without events or notifications. GetPublicInfoAsync decodes one action ticket
 * and reports that action's state, and can also issue new tickets for the same signatory's other
 * pending actions. GetPublicMultiInfoAsync does this for each action in a multi-action ticket.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.NotificationMessage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Changes are made in a fixed order: check, stamp marks, complete the action, advance the
    /// flow, record the approval, add the event, save. Jobs are enqueued only after
    /// SaveChangesAsync returns, so a failed save enqueues nothing.
    /// </summary>
    public async Task ApproveAsync(Document doc, FlowAction flowAction, User user,
        List<Api.DocumentMark.DocumentMarkPositionModel>? signatureInitialsPositions = null,
        ImageUploadModel? initialsImage = null,
        bool disableNotifications = false,
        bool? disablePendingActionNotifications = null)
    {
        // This runs before the canceled and expired checks, so a mark-positioning error is
        // reported ahead of them.
        await checkIfMarkHasBeenPositionedAsync(signatureInitialsPositions, doc, flowAction, DocumentMarkType.Initial);

        if (doc.IsCanceled)
            throw exception.Api(ErrorCodes.DocumentCanceled);

        if (doc.IsExpired)
        {
            throw exception.Api(ErrorCodes.DocumentExpired);
        }

        // An approver rule holds several users. The caller must be one of them and must not have
        // approved or refused already. Other action types skip this check.
        if (flowAction is ApproverRule ruleApprover)
        {
            var ruleApproverUser = ruleApprover.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == user.Id);

            if (ruleApproverUser == null)
                throw exception.Api(ErrorCodes.UserNotFoundOnFlow, new { user.Id });

            if (ruleApproverUser.IsApproved || ruleApproverUser.IsRefused)
                throw exception.Api(ErrorCodes.ApproverRuleAlreadyCompleted);
        }

        // Only the initials positions and image are passed. The returned DTOs are then applied to
        // the document's marks.
        var dtoList = await updateMarksToBeStampedAsync(doc, flowAction, user, null, signatureInitialsPositions, null, initialsImage);

        applyChangesToDocumentMarks(doc, dtoList);

        // updateDocumentFlowAsync reads the statuses in doc.FlowActions, so it has to run after
        // CompleteAsync has acted on this action.
        await flowActionService.CompleteAsync(doc, flowAction, user, disableNotifications);

        await updateDocumentFlowAsync(
            doc,
            user,
            disableNotifications,
            disablePendingActionNotifications
        );

        // A plain Approver records the approval against the action itself, and an ApproverRule
        // records it against the caller's rule user. Any other action type records no approval
        // transaction.
        if (flowAction is Approver approver)
        {
            await transactionService.CreateApprovalAsync(doc, approver);
        }
        else if (flowAction is ApproverRule rule)
        {
            // The lookup cannot miss here, because the check at the top of the method already
            // threw when this user was absent from the rule.
            var ruleApproverUser = rule.ApproverRuleUsers.FirstOrDefault(aru => aru.UserId == user.Id);

            await transactionService.CreateApprovalAsync(doc, ruleApproverUser);
        }

        await business.AddEventAsync(EventTypes.Approved, doc, user, $"Document approved by {user.Name} (UserId: {user.Id}, ActionId: {flowAction.Id})");

        await dbContext.SaveChangesAsync();
        await enqueueUpdateActionJobsAsync(doc, flowAction, user);
    }

    private async Task updateDocumentFlowAsync(Document doc, Entities.Agent agent, bool disableNotifications = false,
        bool? disablePendingActionNotifications = null)
    {
        // This is true while any action is still Pending. In that case the method does nothing, so
        // the flow only advances once no action in the current step is pending.
        var docHasApprovedCompleted = doc.FlowActions.Any(fa => fa.Status == ActionStatus.Pending);

        var notificationDict = new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto>();

        // A document that is already Refused is left as it is.
        if (!docHasApprovedCompleted && doc.Status != DocumentStatus.Refused)
        {
            // These are the actions that are neither Completed nor Refused, for example Created
            // actions in later steps.
            var areThereMoreFlowActionsToBeCompleted = doc.FlowActions.Any(fa => fa.Status != ActionStatus.Completed && fa.Status != ActionStatus.Refused);

            if (areThereMoreFlowActionsToBeCompleted)
            {
                // The next step is the lowest Step among Created actions. Example: Completed in
                // step 1 and Created in steps 2 and 3 gives nextStep 2.
                var nextStep = doc.FlowActions
                    .Where(fa => fa.Status == ActionStatus.Created)
                    .Min(fa => fa.Step);

                // A non-null disablePendingActionNotifications overrides disableNotifications for
                // this step only. Example: disableNotifications true with the override false still
                // sends pending-action notifications and creates reminders.
                var disablePendingForNextStep = disablePendingActionNotifications ?? disableNotifications;

                setStepPendingAndCreateNotifications(doc, nextStep, notificationDict, disablePendingForNextStep);

                // Reminders are created, only when pending notifications are on, for every action
                // in the next step, including ones that were not Created.
                if (!disablePendingForNextStep)
                {

                    var idList = doc.FlowActions
                    .FindAll(f => f.Step == nextStep)
                    .ConvertAll(f => f.Id);

                    await reminderService.CreateAsync(idList, doc.Subscription);
                }

                // This is called in both cases. What it sends depends on what
                // setStepPendingAndCreateNotifications put into notificationDict.
                await notificationService.CreateNotificationsAsync(notificationDict);
            }
            else
            {
                // When refusals are allowed to leave the document unrefused, a flow that ends with
                // no Completed action at all is refused, with an empty reason, instead of
                // concluded.
                if (this.appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument
                    && !doc.FlowActions.Any(fa => fa.Status == ActionStatus.Completed))
                {
                    await refuseAsync(doc, agent, string.Empty, null, disableNotifications);
                }
                else
                {
                    await concludeDocumentFlowAsync(doc, agent, disableNotifications);
                }
            }
        }
    }
    /// <summary>
    /// The status becomes ReadyForClose first. Documents with an external flow stop there with an
    /// event, and the others are concluded at once, which moves them on to Closed.
    /// </summary>
    private async Task concludeDocumentFlowAsync(Document doc, Entities.Agent agent, bool disableNotifications = false)
    {
        doc.Status = DocumentStatus.ReadyForClose;
        doc.UpdateDate = DateTimeOffset.Now;

        if (doc.HasExternalFlow)
        {
            await business.AddEventAsync(EventTypes.ExternalFlowCompleted, doc, agent);
        }
        else
        {
            await concludeDocumentAsync(doc, agent, disableNotifications);
        }
    }

    private async Task concludeDocumentAsync(Document doc, Entities.Agent agent, bool disableNotifications = false)
    {
        // Electronic documents get a final signature with the certificate from
        // electronicSignatureCertificateService. The result replaces the stored signed file, and
        // its hash is kept on the document.
        if (doc.SignatureType == SignatureTypes.Electronic)
        {
            PKCertificateWithKey certificate = await this.electronicSignatureCertificateService.GetCertificateAsync();

            var completedSignature = await SignDocWithCertificateAsync(doc, null, null, null, certificate, null, null, completeDocument: true);

            await this.signedDocumentService.UpdateAsync(doc.SignedDocument!, completedSignature.SignedFile!);

            doc.SignatureHash = completedSignature.SignatureHash;
        }

        doc.Status = DocumentStatus.Closed;

        await business.AddEventAsync(EventTypes.ConcludedDocument, doc, agent);

        // disableNotifications suppresses the participant or observer conclusion messages and the
        // welcome messages. The notified-emails message at the end is sent either way.
        if (!disableNotifications)
        {
            if (this.appGeneralConfig.NotifyConclusion)
            {
                await this.notificationService.NotifyAllParticipantsConcludedDocumentAsync(doc);
            }
            else
            {
                await this.notificationService.NotifyObserversConcludedDocumentAsync(doc);
            }

            this.notificationService.NotifyUsersThatShouldReceiveWelcomeMessage(doc);
        }
        var notifiedEmails = await this.jsonService.GetDocumentNotifiedEmailsWithLanguageAsync(doc.NotifiedEmailsJsonStorageId);
        await this.notificationService.NotifyNotifiedEmailsConcludedDocumentAsync(doc, notifiedEmails);
    }

    /// <summary>
    /// This is synchronous and only sets doc.Status and the pending step; it adds no events, sends
    /// no notifications and does not save. The checks are ordered: any refusal when the setting is
    /// off, then remaining actions, then no completions when the setting is on, and finally Closed.
    /// </summary>
    public void RecalculateDocumentStatus(Document doc)
    {
        if (!this.appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument &&
            doc.FlowActions.Any(fa => fa.Status == ActionStatus.Refused))
        {
            doc.Status = DocumentStatus.Refused;
            return;
        }
        var areThereMoreFlowActionsToBeCompleted = doc.FlowActions
            .Where(fa => fa.Status != ActionStatus.Completed && fa.Status != ActionStatus.Refused)
            .ToList();

        if (areThereMoreFlowActionsToBeCompleted.Any())
        {
            // Unlike updateDocumentFlowAsync, the next step here is the lowest step among all
            // remaining actions, Pending ones included. Example: Pending in step 2 and Created in
            // step 3 gives step 2.
            var nextStep = areThereMoreFlowActionsToBeCompleted.Select(fa => fa.Step).Min();
            flowActionService.SetStepPending(doc, nextStep, false);
            doc.Status = DocumentStatus.WaitingSignatures;
            return;
        }
        // This case is reached only when every action is Completed or Refused. If none is
        // Completed, the document counts as Refused.
        if (this.appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument &&
            !doc.FlowActions.Any(fa => fa.Status == ActionStatus.Completed))
        {
            doc.Status = DocumentStatus.Refused;
            return;
        }
        doc.Status = DocumentStatus.Closed;
    }

    /// <summary>
    /// Returns a model describing the ticket's action for a public page. getPendingSignatureTickets
    /// adds new tickets for the same signatory's other pending actions.
    /// </summary>
    public async Task<PublicActionInfoModel> GetPublicInfoAsync(string key, string ticket, bool getPendingSignatureTickets, string? ipAddress)
    {

        var doc = await documentRepository.SelectByKeyAsync(key, ipAddress, true, false, false, true);

        var ticketData = await flowActionTicketProvider.DecodeAsync(ticket);

        // An expired ticket returns a model that has only IsTicketExpired set, without looking up
        // the action.
        if (ticketData.IsExpired)
        {
            return new PublicActionInfoModel() { IsTicketExpired = true };
        }

        // Declarando por fora pra manter escopo
        FlowAction? pendingFlowAction = null;
        ActionStatus? ruleUserStatus = null;
        User? user = null;
        string? qrCode = null;
        string? userEmail = null;

        // Procura APENAS no documento carregado
        var flowAction = doc.FlowActions.FirstOrDefault(f => f.Id == ticketData.FlowActionId)
          ?? throw this.exception.Api(ErrorCodes.FlowActionNotFound);

        // pendingFlowAction stays null unless the action can still be acted on. Signer and
        // Approver set user only when pending, while the rule cases always set the rule member's
        // user.
        switch (flowAction)
        {
            case Entities.Signer signer:
                if (signer.Status == ActionStatus.Pending)
                {
                    // Atribuir a Ação pendente e seu usuario
                    pendingFlowAction = signer;

                    user = signer.User;
                    // The signer's email is exposed only when electronic-signature authentication
                    // is required. The same applies to the SignRule case below.
                    userEmail = signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.ElectronicSignature) ? signer.User.EmailAddress : null;
                    qrCode = Api.QRCode.SignerQRCode.CreatePublicSignatureQRCodeV2(new Uri(generalConfig.Value.SiteUrl), key, ticket);
                }
                break;
            case Approver approver:
                if (approver.Status == ActionStatus.Pending)
                {
                    pendingFlowAction = approver;
                    user = approver.User;
                    userEmail = approver.User.EmailAddress;
                }
                break;
            case SignRule rule:
                var signRuleUser = flowActionService.GetSignRuleUser(rule, ticketData.RuleUserId);
                user = signRuleUser.User;

                // The rule counts as actionable for this member only while the member has neither
                // signed nor refused.
                if (rule.Status == ActionStatus.Pending
                    && (signRuleUser.SignatureDate is null && signRuleUser.RefusalDate is null))
                {
                    // Atribuir a Regra pendente e seu usuario
                    pendingFlowAction = rule;

                    userEmail = rule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.ElectronicSignature) ? signRuleUser.User.EmailAddress : null;
                    qrCode = Api.QRCode.SignerQRCode.CreatePublicSignatureQRCodeV2(new Uri(generalConfig.Value.SiteUrl), key, ticket);
                }

                // Once the member has signed or refused while the rule as a whole is still
                // pending, ruleUserStatus reports the member's own outcome, Completed or Refused.
                if (rule.Status == ActionStatus.Pending
                    && (signRuleUser.SignatureDate is not null || signRuleUser.RefusalDate is not null)
                )
                {
                    ruleUserStatus = signRuleUser.SignatureDate is not null ? ActionStatus.Completed : ActionStatus.Refused;
                }
                break;
            case ApproverRule rule:
                var approverRuleUser = flowActionService.GetApproverRuleUser(rule, ticketData.RuleUserId);
                user = approverRuleUser.User;

                if (rule.Status == ActionStatus.Pending)
                {
                    if (!approverRuleUser.IsRefused && !approverRuleUser.IsApproved)
                    {
                        pendingFlowAction = rule;
                        // An email set on the rule user takes precedence over the user's account
                        // email.
                        userEmail = approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress;
                    }
                    else
                    {
                        ruleUserStatus = approverRuleUser.IsApproved ? ActionStatus.Completed : ActionStatus.Refused;
                    }
                }
                break;
            default:
                throw this.exception.Api(ErrorCodes.FlowActionNotFound);
        }

        // Carrega os Anexos e arquivos públicos
        await this.attachmentRepository.LoadPublicAttachmentsAsync(doc);
        var files = doc.IsEnvelope ? await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id, DocumentFileTypes.EnvelopePart) : null;

        // Lista de TICKETS de ASSINATURA
        var pendingSignatureTickets = new List<string>();
        // Only signer-type actions get sibling tickets; approver actions never do.
        bool isApprover = flowAction is Approver || flowAction is ApproverRule;

        if (!isApprover && getPendingSignatureTickets)
        {
            var signatoryUser = flowActionService.GetActionUser(flowAction, ticketData.RuleUserId);

            // This keeps pending, non-optional Signer actions for the same user, and SignRule
            // actions where that user is a non-optional member who has not signed or refused.
            var pendingActions = doc.FlowActions
                .Where(f => f.Status is ActionStatus.Pending && !f.IsOptional)
                .Where(f => (f is Entities.Signer s && s.User?.Id == signatoryUser.Id) || (f is SignRule rule && rule.SignRuleUsers.Any(r => r.UserId == signatoryUser.Id && r.SignatureDate == null && r.RefusalDate == null && !r.IsOptional)));

            foreach (var p in pendingActions)
            {
                // For a SignRule the filter above guarantees a matching member, so First does not
                // throw. For a Signer the value is null.
                var signRuleUserId = (p as SignRule)?.SignRuleUsers.First(r => r.UserId == signatoryUser.Id).Id;

                // Each new ticket goes through the same channel as the incoming one. Example: an
                // Email ticket yields IssueEmailTicketAsync with the same RecipientEmail. Unlisted
                // types fall back to a user ticket.
                string signatoryTicket = ticketData.AuthenticationType switch
                {
                    FlowActionTicketAuthenticationType.Application => await flowActionTicketProvider.IssueApplicationTicketAsync(p.Id, ticketData.RequesterApplicationId!.Value, signRuleUserId),
                    FlowActionTicketAuthenticationType.Email => await flowActionTicketProvider.IssueEmailTicketAsync(p.Id, ticketData.RecipientEmail!, signRuleUserId),
                    FlowActionTicketAuthenticationType.SMS => await flowActionTicketProvider.IssueSMSTicketAsync(p.Id, ticketData.RecipientPhone!, signRuleUserId),
                    FlowActionTicketAuthenticationType.Whatsapp => await flowActionTicketProvider.IssueWhatsappTicketAsync(p.Id, ticketData.RecipientPhone!, signRuleUserId),
                    _ => await flowActionTicketProvider.IssueUserTicketAsync(p.Id, ticketData.RequesterUserId ?? signatoryUser.Id, signRuleUserId)
                };

                pendingSignatureTickets.Add(signatoryTicket);
            }
        }
        // The document's FlowActions are cleared after every use above, so the model is built
        // without the participant list. flowAction and pendingFlowAction still hold their
        // references.
        if (this.appGeneralConfig.HideParticipantsListAndOrderOfActionsForNonManagers)
        {
            doc.FlowActions = null;
        }

        var blockDownload = await subscriptionService.CheckHideDownloadOptionForPendingDocumentsAsync(doc.SubscriptionId);
        return mc.ToInfoModel(
            flowAction.Id,
            doc,
            pendingFlowAction,
            ticketData.IsExpired,
            user?.Identifier,
            qrCode,
            flowAction.Status,
            user?.Id,
            userEmail,
            user?.Name,
            ticketData.AuthenticationType,
            blockDownload,
            user?.Identifiers,
            files,
            pendingSignatureTickets,
            ruleUserStatus,
            flowAction.GetIdentifierTypeForUser(user)
        );
    }

    /// <summary>
    /// A multi ticket covers actions across several documents. Any missing document or action makes
    /// the whole call throw.
    /// </summary>
    public async Task<PublicMultiActionInfoModel> GetPublicMultiInfoAsync(string ticket, string? ipAddress)
    {
        var ticketInfo = await flowActionTicketProvider.DecodeMultiAsync(ticket, true);
        var infoList = new List<PublicActionInfoModel>();

        if (ticketInfo.IsExpired)
        {
            // An expired ticket returns an empty list flagged as expired.
            return new PublicMultiActionInfoModel() { ActionInfo = infoList, IsTicketExpired = true };
        }

        // Distinct means a document with several listed actions is loaded only once.
        var documentIds = ticketInfo.FlowActions.Select(f => f.DocumentId).Distinct().ToList();
        var documents = await documentRepository.SelectByIdsAsync(documentIds, true);

        foreach (var action in ticketInfo.FlowActions)
        {
            var doc = documents.FirstOrDefault(d => d.Id == action.DocumentId)
                    ?? throw this.exception.Api(ErrorCodes.DocumentNotFound);

            var flowAction = doc.FlowActions.FirstOrDefault(f => f.Id == action.FlowActionId)
                ?? throw this.exception.Api(ErrorCodes.FlowActionNotFound);

            // Each action gets its own ticket DTO, which copies the requester, recipient, phone
            // and expiration fields shared by the multi ticket.
            var simpleTicket = new FlowActionTicketDto()
            {
                FlowActionId = action.FlowActionId,
                RuleUserId = action.RuleUserId,
                RequesterApplicationId = ticketInfo.RequesterApplicationId,
                RequesterUserId = ticketInfo.RequesterUserId,
                RecipientEmail = ticketInfo.RecipientEmail,
                RecipientPhone = ticketInfo.RecipientPhone,
                PhoneAuthenticationType = ticketInfo.PhoneAuthenticationType,
                ExpirationDate = ticketInfo.ExpirationDate,
            };

            // Monta uma info individual
            var info = await getPublicInfoInternalAsync(doc, flowAction, simpleTicket, ticket, false);
            infoList.Add(info);
        }

        // The tickets carried in the decoded multi ticket are returned alongside the per-action
        // info.
        return new PublicMultiActionInfoModel()
        {
            ActionInfo = infoList,
            Tickets = ticketInfo.Tickets
        };
    }
}
