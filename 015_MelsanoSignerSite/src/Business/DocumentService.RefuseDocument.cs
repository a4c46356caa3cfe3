using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Refuses the document.
    /// </summary>
    public async Task RefuseDocumentAsync(Guid? ruleUserId,
        FlowAction? flowAction,
        Document document,
        Agent agent,
        string? reason,
        bool disableNotifications)
    {
        // Checks run in this order, so a document with several flags set reports the first
        // matching error.
        if (document.IsConcluded)
        {
            throw exception.Api(ErrorCodes.DocumentAlreadyConcluded);
        }

        if (document.IsCanceled)
        {
            throw exception.Api(ErrorCodes.DocumentAlreadyCanceled);
        }

        if (document.IsPaused)
        {
            throw exception.Api(ErrorCodes.DocumentAlreadyPaused);
        }

        if (document.IsExpired)
        {
            throw exception.Api(ErrorCodes.DocumentAlreadyExpired);
        }

        if (document.Status == DocumentStatus.Refused)
        {
            throw exception.Api(ErrorCodes.DocumentAlreadyRefused);
        }

        // This setting blocks refusal only for signing actions (SignRule or Signer). Approvers can
        // still refuse.
        if (appGeneralConfig.DisableRefuseSignature && (flowAction is SignRule || flowAction is Entities.Signer))
        {
            throw exception.Api(ErrorCodes.DocumentSignatureRefusalNotPermitted);
        }

        if (flowAction?.DisableRefusal == true)
        {
            throw exception.Api(ErrorCodes.FlowActionRefusalNotAllowed);
        }

        var concludeDoc = true;
        var updateDocument = false;
        var now = timeService.GetDateNow();
        var updateFlowAction = false;

        if (ruleUserId.HasValue
            && flowAction is SignRule signRule)
        {
            // First throws if ruleUserId is not a member of this rule, so the caller must pass a
            // user that belongs to the rule.
            var signRuleUser = signRule.SignRuleUsers.First(a => a.UserId == ruleUserId);
            updateRefusalDetails(signRuleUser, now, reason, flowAction, document);
            // These counts are taken after the refusal is recorded on the rule user, so they
            // reflect that refusal.
            var pendingSignerCount = signRule.SignRuleUsers
                .Count(sru => !sru.SignatureDate.HasValue && !sru.RefusalDate.HasValue);
            var remainingSignatures = signRule.NumberRequiredSignatures - signRule.SignRuleUsers
                .Count(sru => sru.SignatureDate.HasValue);
            // The rule keeps going only if the participants still pending can supply the
            // signatures still missing. For example, with 3 required and 1 signed, 2 are missing,
            // so 2 or more pending continues the flow and 1 pending refuses the document.
            if (signRule.AllowRuleFlowToContinueIfRefused && pendingSignerCount >= remainingSignatures)
            {
                concludeDoc = false;
                documentUserService.ResetPending(document, signRuleUser.UserId);

                await business.AddEventAsync(EventTypes.RefusedDocument, document, agent,
                    $"SignRuleUserId: {signRuleUser.Id}\r\n{reason}");
                updateDocument = true;
            }
        }

        if (ruleUserId.HasValue
            && flowAction is ApproverRule approverRule)
        {
            var approverRuleUser = approverRule.ApproverRuleUsers.First(aru => aru.UserId == ruleUserId);
            updateRefusalDetails(approverRuleUser, now, reason, flowAction, document);
            flowActionService.TakeNameSnapshot(approverRuleUser);

            var pendingApproversCounter = approverRule.ApproverRuleUsers
                .Count(aru => !aru.IsApproved && !aru.IsRefused);
            var remainingApprovals = approverRule.NumberRequiredApprovers - approverRule.ApproverRuleUsers
                .Count(aru => aru.IsApproved);
            if (approverRule.AllowRuleFlowToContinueIfRefused && pendingApproversCounter >= remainingApprovals)
            {
                concludeDoc = false;
                documentUserService.ResetPending(document, approverRuleUser.UserId);

                await business.AddEventAsync(EventTypes.RefusedDocument, document, agent,
                    $"ApproverRuleUserId: {approverRuleUser.Id}\r\n{reason}");
                updateDocument = true;
            }
        }

        var concludeFlow = false;
        // Only runs when a rule has not already kept the flow alive, so a refusal is never handled
        // twice.
        if (appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument
            && flowAction is not null
            && !updateDocument)
        {
            // If the action is one of the document's flow actions, only that action is refused and
            // the flow moves on. Otherwise, if some action has completed, the flow is concluded
            // instead of the document being refused.
            if (document.FlowActions.Exists(fa => fa.Id == flowAction.Id))
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
                await updateDocumentFlowAsync(document, agent, disableNotifications);
                documentUserService.ResetPending(document);
                concludeDoc = false;
            }
            else if (document.FlowActions.Exists(fa => fa.Status == ActionStatus.Completed))
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
                await concludeDocumentFlowAsync(document, agent, disableNotifications);

                concludeDoc = false;
                concludeFlow = true;
                updateFlowAction = true;
            }
        }

        // The document is marked Refused only when neither rule continuation nor the config path
        // kept it open.
        if (concludeDoc)
        {
            document.Status = DocumentStatus.Refused;
            document.UpdateDate = now;
            document.StatusUpdatedById = agent.Id;

            if (flowAction is not null)
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
            }
            else
            {
                document.StatusUpdateReason = reason;
                business.AddEvent(EventTypes.RefusedDocument, document, reason);
            }

            updateFlowAction = true;
        }

        if (!disableNotifications)
        {
            await notificationService.NotifyDocumentRefusedAsync(document, agent, reason);
        }

        if (updateFlowAction)
        {
            await flowActionService.ResetPendingActionsAsync(document);
            documentUserService.ResetPending(document);
        }

        // Changes are saved before jobs are queued, because the jobs receive only ids and must
        // find the persisted state.
        await dbContext.SaveChangesAsync();

        enqueueNotSentNotifications(document);
        // Loads the subscription when the navigation property is not populated.
        var subscription = document.Subscription ?? 
                           await subscriptionRepository.SelectByIdAsync(document.SubscriptionId);
        if (await webhookService.HasWebhooksAsync(subscription))
        {
            var webhooks = await webhookService.GetWebhooksAsync(subscription);
            var flowActionId = flowAction?.Id;
            // Processa webhook de documento recusado
            var refusedWebhooks = webhooks
                .Where(w => w.Accepts(WebhookTypes.DocumentRefused));
            foreach (var webhook in refusedWebhooks)
            {
                jobScheduler.Enqueue<IWebhookJob>(j
                    => j.RunDocumentRefusedAsync(document.Id,
                        flowActionId,
                        ruleUserId,
                        webhook.Id,
                        JobCancellationToken.Null));
            }

            if (concludeFlow)
            {
                // The concluded webhook is sent only when the flow was concluded on the config
                // path.
                processConcludedWebhook(webhooks, document);
            }
        }

        if (telrivikConfig.Enabled)
        {
            // A refused document cancels sessions for the whole document. Otherwise only the
            // refused action's sessions are cancelled.
            if (concludeDoc)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j =>
                    j.RunForDocumentAsync(document.SubscriptionId,
                        document.Id,
                        null,
                        JobCancellationToken.Null));
            }
            else if (flowAction is not null)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j =>
                    j.RunForFlowActionAsync(document.SubscriptionId,
                        flowAction.Id,
                        JobCancellationToken.Null));
            }
        }
    }
}
