using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Document;
using Melsano.Signer.Api.Model;
using Melsano.Signer.Api.Shared;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Signature.Validate.Response;
using Melsano.Signer.Api.Utils;
using Melsano.Signer.Site.Classes.Data;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.EntityObjects;
using Melsano.Signer.Site.Exceptions;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Repositories;
using Microsoft.EntityFrameworkCore;
using Signer.Api.Options.Autentique;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    #region refuse methods
    /// <summary>
    /// Handles a refusal by a signer, approver or rule member. Depending on group rules and app
    /// config, the flow may continue, advance or conclude, or the document is marked refused.
    /// Changes are saved before jobs are enqueued, so the jobs read the persisted state.
    /// </summary>
    public async Task RefuseSignatureAsync(Guid? ruleUserId, FlowAction flowAction, Document document, string reason, Agent agent, bool disableNotifications = false)
    {
        if (document.IsConcluded) throw exception.Api(ErrorCodes.DocumentAlreadyConcluded);
        if (document.IsCanceled) throw exception.Api(ErrorCodes.DocumentCanceled);
        if (document.IsExpired) throw exception.Api(ErrorCodes.DocumentExpired);
        if (document.Status == DocumentStatus.Refused) throw exception.Api(ErrorCodes.DocumentRefused);

        // check app config
        //
        if (appGeneralConfig.DisableRefuseSignature && (flowAction is SignRule || flowAction is Entities.Signer))
            throw exception.Api(ErrorCodes.RefuseSignatureIsDisabled);

        if (flowAction?.DisableRefusal ?? false)
            throw exception.Api(ErrorCodes.FlowActionRefusalIsDisabled);

        var refuseDocument = true;
        var flowActionDone = false;
        var now = timeService.GetDateNow();
        var resetPendingActions = false;

        // handle rule user refusal, and update rule if possible
        //
        if (ruleUserId.HasValue)
            if (flowAction is SignRule signRule)
            {
                // First throws if the rule user is not a member of this rule, so an unknown
                // ruleUserId aborts before any change.
                var signRuleUser = signRule.SignRuleUsers.First(sru => sru.UserId == ruleUserId);
                updateRefusalDetails(signRuleUser, now, reason, flowAction, document);
                // Counted after updateRefusalDetails, so the refusing user already has a refusal
                // date and is not counted as pending.
                var totalPendingSignatures = signRule.SignRuleUsers.Count(sru => sru.SignatureDate == null && sru.RefusalDate == null);
                var remainingSignatures = signRule.NumberRequiredSignatures - signRule.SignRuleUsers.Count(sru => sru.SignatureDate != null);

                // The flow continues only if the remaining members could still reach the required
                // count. Example: 2 required, 1 signed, 1 still pending: remaining 1, pending 1,
                // so the refusal is absorbed.
                if (signRule.AllowRuleFlowToContinueIfRefused && (totalPendingSignatures >= remainingSignatures))
                {
                    refuseDocument = false;
                    documentUserService.ResetPending(document, signRuleUser.UserId); //update document user pending status
                    await business.AddEventAsync(EventTypes.DocumentRefused, document, agent, $"SignRuleUserId: {signRuleUser.Id}\r\n{reason}");
                    flowActionDone = true;
                }
            }
            else if (flowAction is ApproverRule approverRule)
            {
                var approverRuleUser = approverRule.ApproverRuleUsers.First(aru => aru.UserId == ruleUserId);
                updateRefusalDetails(approverRuleUser, now, reason, flowAction, document);
                // Counted after updateRefusalDetails, so the refusing approver is already excluded
                // from the pending count.
                var totalPendingApprovals = approverRule.ApproverRuleUsers.Count(aru => !aru.IsApproved && !aru.IsRefused);
                var remainingApprovals = approverRule.NumberRequiredApprovers - approverRule.ApproverRuleUsers.Count(aru => aru.IsApproved);

                if (approverRule.AllowRuleFlowToContinueIfRefused && (totalPendingApprovals >= remainingApprovals))
                {
                    refuseDocument = false;
                    documentUserService.ResetPending(document, approverRuleUser.UserId); //update document user pending status
                    await business.AddEventAsync(EventTypes.DocumentRefused, document, agent, $"ApproverRuleUserId: {approverRuleUser.Id}\r\n{reason}");
                    flowActionDone = true;
                }
            }

        // check config to refuse document in another way than marking it as refused
        //
        var finishDocumentWebhook = false;

        // Skipped when a rule already absorbed the refusal, so a single refusal never takes both
        // paths.
        if (appGeneralConfig.AllowFlowActionRefusalToNotRefuseDocument && flowAction != null && !flowActionDone)
        {
            // If a later flow action exists, only this action is refused and the flow moves on.
            var hasNextFlowAction = document.FlowActions.Exists(fa => fa.Index > flowAction.Index);
            if (hasNextFlowAction)
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
                await updateDocumentFlowAsync(document, agent, disableNotifications);
                documentUserService.ResetPending(document);
                refuseDocument = false;
            }
            else if (document.FlowActions.Exists(fa => fa.Status == ActionStatus.Active))
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
                await concludeDocumentFlowAsync(document, agent, disableNotifications);
                refuseDocument = false;
                resetPendingActions = true;
                finishDocumentWebhook = true;
            }
        }

        // refuse document
        //
        if (refuseDocument)
        {
            document.Status = DocumentStatus.Refused;
            document.UpdateDate = now;

            document.StatusUpdatedById = agent.Id;

            // With a flow action, the refusal is recorded through the action. Without one, the
            // reason and event go on the document itself.
            if (flowAction != null)
            {
                await refuseFlowActionAsync(document, agent, reason, flowAction);
            }
            else
            {
                document.StatusUpdateReason = reason;

                business.AddEvent(EventTypes.DocumentRefused, document, reason);
            }

            resetPendingActions = true;
        }

        // send notification(s)
        //
        if (!disableNotifications)
        {
            await notificationService.NotifyDocumentRefusedAsync(document, agent, reason);
        }

        // Runs after notifications, so they still see the pending state from before the refusal.
        if (resetPendingActions)
        {
            await flowActionService.ResetPendingActionsAsync(document);
            documentUserService.ResetPending(document);
        }

        await dbContext.SaveChangesAsync();
        // Runs after the save, so only persisted notifications are queued.
        enqueueNotSentNotifications(document); //enqueue notification in case any is not sent by the operations triggered in this method

        // Falls back to loading the subscription when the navigation property is not loaded.
        var subscription = document.Subscription ?? await subscriptionRepository.SelectByIdAsync(document.SubscriptionId);

        // enqueue webhooks
        //

        if (!string.IsNullOrEmpty(subscription.WebhookSettingsJsonStorageId))
        {
            var flowActionId = flowAction?.Id;
            // This passes the local subscription, which may have been loaded by the fallback
            // above.
            var webhooks = await webhookService.GetWebhooksAsync(subscription);
            foreach (var webhook in webhooks)
            {
                // One job per webhook, so a failure in one does not block the others.
                jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentRefusedAsync(document.Id, flowActionId, ruleUserId, webhook.Id, JobCancellationToken.Null));
            }
            if (finishDocumentWebhook) processConcludedWebhook(webhooks, document);
        }

        // When the document is refused, all remote sessions of the document are cancelled. When
        // the flow continues, only the sessions of the refused action are cancelled.
        if (telrivikConfig.Enabled)
        {
            if (refuseDocument)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForDocumentAsync(document.SubscriptionId, document.Id, null, JobCancellationToken.Null));
            }
            else if (flowAction != null)
            {
                jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j => j.RunForFlowActionAsync(document.SubscriptionId, flowAction.Id, JobCancellationToken.Null));
            }
        }
    }
    #endregion
}
