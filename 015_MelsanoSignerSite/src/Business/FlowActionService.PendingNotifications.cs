/*
 * Sends a flow participant's notifications again, starting from an old ticket. Centralized tickets
 * go to refreshCentralizedTicketAsync. Other tickets are decoded, and the flow action and its
 * document are loaded. Notifications are then built according to the participant's kind: pending
 * signature or approval notices while the document is open, or document-concluded notices once it
 * is concluded. The new notifications are saved in one batch, and only then is each one handed to
 * the job scheduler.
 */
using Hangfire;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FlowActionTicketDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto.FlowActionTicketDto;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {
        public async Task RegisterPendingFlowActionNotifications(string oldTicket)
        {
            // Centralized tickets return early, so they never reach the decoding and switch below.
            if (flowActionTicketProvider.IsCentralizedTicket(oldTicket))
            {
                await refreshCentralizedTicketAsync(oldTicket);
                return;
            }

            // The decoded ticket supplies the flow action id and, for rules, the member id. As for
            // the centralized ones, an expired ticket still names its participant.
            FlowActionTicketDto flowActionTicket = await flowActionTicketProvider.DecodeAsync(oldTicket, ensureValidity: false);
            FlowAction flowAction = await flowActionRepository.SelectByIdAsync(flowActionTicket.FlowActionId);
            Document document = await documentRepository.SelectSimpleByIdAsync(flowAction.DocumentId);
            List<Notification> notifications = [];
            // The switch dispatches on the runtime type of the flow action. Signers and approvers
            // are notified as themselves. Rule kinds first pick one member of the rule, using the
            // ticket's RuleUserId, and also pass that member's id alongside the rule id.
            switch (flowAction)
            {
                // The qualifier is required because inside this namespace a bare Signer would bind
                // to the Melsano.Signer namespace rather than the entity.
                case Entities.Signer:
                    Entities.Signer signer = (Entities.Signer)flowAction;
                    var signerDto = new NotificationUserDto(signer);
                    // IsConcluded decides which notifications are built. An open document yields a
                    // pending-signature notice whose recipient type comes from the signer. A
                    // concluded document yields the concluded notice for the same user.
                    notifications.AddRange(!document.IsConcluded 
                        ? await notificationService.CreatePendingSignatureNotificationsAsync(document, signer.Id, signerDto, notificationService.GetRecipientType(signer), notificationLanguage: signerDto.NotificationLanguage) 
                        : await notificationService.CreateDocumentConcludedNotificationsAsync(document, signerDto));
                    break;

                case Approver:
                    Approver approver = (Approver)flowAction;
                    var approverDto = new NotificationUserDto(approver);
                    notifications.AddRange(!document.IsConcluded 
                        ? await notificationService.CreatePendingApprovalNotificationsAsync(document, approverDto, approver.Id, notificationLanguage: approverDto.NotificationLanguage) 
                        : await notificationService.CreateDocumentConcludedNotificationsAsync(document, approverDto));
                    break;

                case SignRule:
                    SignRule signRule = (SignRule)flowAction;
                    // The member is chosen from the rule by the id carried in the decoded ticket,
                    // so a rule with several members notifies only the one the ticket named.
                    var signRuleUser = GetSignRuleUser(signRule, flowActionTicket.RuleUserId);
                    var signRuleUserDto = new NotificationUserDto(signRuleUser);
                    notifications.AddRange(!document.IsConcluded 
                        ? await notificationService.CreatePendingSignatureNotificationsAsync(document, signRule.Id, signRuleUserDto, notificationService.GetRecipientType(signRule), signRuleUser.Id, notificationLanguage: signRuleUserDto.NotificationLanguage) 
                        : await notificationService.CreateDocumentConcludedNotificationsAsync(document, signRuleUserDto));
                    break;

                case ApproverRule:
                    ApproverRule approverRule = (ApproverRule)flowAction;
                    var approverRuleUser = GetApproverRuleUser(approverRule, flowActionTicket.RuleUserId);
                    var approverRuleUserDto = new NotificationUserDto(approverRuleUser);
                    notifications.AddRange(!document.IsConcluded 
                        ? await notificationService.CreatePendingApprovalNotificationsAsync(document, approverRuleUserDto, approverRule.Id, null, approverRuleUser.Id, notificationLanguage: approverRuleUserDto.NotificationLanguage) 
                        : await notificationService.CreateDocumentConcludedNotificationsAsync(document, approverRuleUserDto));
                    break;

                default:
                    // Any other subtype throws here, before anything is added to the context or
                    // saved.
                    throw new NotSupportedException($"Unsupported type: {flowAction}");
            }

            // All notifications are added and written in a single SaveChangesAsync call.
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();

            // Enqueuing happens only after the save succeeds, so a failed save schedules no jobs.
            foreach (Notification notification in notifications)
            {
                jobScheduler.Enqueue(notification);
            }
        }

        /// <summary>
        /// The ticket refresh of the documents controller's public action-ticket route: the participant the (possibly
        /// expired) ticket names is sent its notifications again, with new tickets.
        /// </summary>
        public Task RefreshTicketAsync(string ticket) => RegisterPendingFlowActionNotifications(ticket);
    }
}
