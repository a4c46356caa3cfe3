/*
 * Sends notifications after one step of a document's signing or approval flow is finished. The
 * ticket is decoded to find the flow action, and the document is loaded from that action's
 * DocumentId. The action's concrete type picks which notifications are built. A concluded document
 * gets document-concluded notifications, and an open one gets pending-signature or
 * pending-approval notifications. All notifications are saved in one SaveChangesAsync call before
 * any of them is handed to the job scheduler.
 */
using AutoMapper;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Business.Access;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Data;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Errors;
using Melsano.Signer.Site.Jobs;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {
        /// <summary>
        /// Takes the encoded ticket of the step that just finished. Nothing is returned; the work
        /// shows up as saved notification rows and queued jobs.
        /// </summary>
        public async Task FinishAsync(string oldTicket)
        {
            // The decoded ticket supplies FlowActionId and, for rule-based actions, the RuleUserId
            // of the person who acted.
            var ticket = await flowActionTicketProvider.DecodeAsync(oldTicket);
            // The action is loaded with track: false and is only read here; the only entities
            // added to the context are the notifications.
            var flowAction = await flowActionRepository.SelectByIdAsync(ticket.FlowActionId, track: false);
            var doc = await documentRepository.SelectSimpleByIdAsync(flowAction.DocumentId);
            var notifications = new List<Notification>();

            // Type patterns are tested top to bottom and the first match wins. A type that matches
            // none of them falls to default and throws before anything is saved.
            switch (flowAction)
            {
                case Entities.Signer signer:
                    {
                        var notificationUser = new NotificationUserDto(signer);
                        
                        if (doc.IsConcluded)
                        {
                            notifications.AddRange(await notificationService.CreateDocumentConcludedNotificationsAsync(doc, notificationUser));
                        }
                        else
                        {                
                            // For a direct signer, toUserId and the recipient type both come from
                            // the signer entity itself.
                            notifications.AddRange(await notificationService.CreatePendingSignatureNotificationsAsync(
                                document: doc,
                                toUserId: signer.Id,
                                notificationUser: notificationUser,
                                recipientType: notificationService.GetRecipientType(signer),
                                notificationLanguage: notificationUser.NotificationLanguage));
                        }

                        break;
                    }

                case Approver approver:
                    {
                        // The same NotificationUserDto construction and concluded-or-pending
                        // choice as the signer case, but with approval notifications.
                        var notificationUser = new NotificationUserDto(approver);
                        
                        if (doc.IsConcluded)
                        {
                            notifications.AddRange(await notificationService.CreateDocumentConcludedNotificationsAsync(doc, notificationUser));
                        }
                        else
                        {    
                            notifications.AddRange(await notificationService.CreatePendingApprovalNotificationsAsync(
                                document: doc,
                                notificationUser: new NotificationUserDto(approver), 
                                toUserId: approver.Id,
                                notificationLanguage: notificationUser.NotificationLanguage));
                        }
                        break;
                    }

                case SignRule signRule:
                    {
                        // A rule stands for a group, so the person who acted is picked from the
                        // rule using the ticket's RuleUserId. Their data feeds the
                        // NotificationUserDto.
                        var signRuleUser = GetSignRuleUser(signRule, ticket.RuleUserId);
                        var notificationUser = new NotificationUserDto(signRuleUser);
                        
                        if (doc.IsConcluded)
                        {
                            notifications.AddRange(await notificationService.CreateDocumentConcludedNotificationsAsync(doc, notificationUser));
                        }
                        else
                        {    
                            // toUserId is the rule's own Id and toRuleUserId is the chosen
                            // member's Id, so the notification is tied to both.
                            notifications.AddRange(await notificationService.CreatePendingSignatureNotificationsAsync(
                                document: doc,
                                toUserId: signRule.Id,
                                notificationUser: notificationUser,
                                recipientType: notificationService.GetRecipientType(signRule),
                                toRuleUserId: signRuleUser.Id,
                                notificationLanguage: notificationUser.NotificationLanguage));
                        }
                        break;
                    }

                case ApproverRule approverRule:
                    {
                        // Resolves the acting member of an approver rule from the ticket's
                        // RuleUserId, as in the SignRule case.
                        var approverRuleUser = GetApproverRuleUser(approverRule, ticket.RuleUserId);
                        var notificationUser = new NotificationUserDto(approverRuleUser);
                        
                        if (doc.IsConcluded)
                        {
                            notifications.AddRange(await notificationService.CreateDocumentConcludedNotificationsAsync(doc, notificationUser));
                        }
                        else
                        {    
                            notifications.AddRange(await notificationService.CreatePendingApprovalNotificationsAsync(
                                document: doc,
                                notificationUser, 
                                toUserId: approverRule.Id,
                                toRuleUserId: approverRuleUser.Id,
                                notificationLanguage: notificationUser.NotificationLanguage));
                        }
                        break;
                    }

                default:
                    {
                        throw new NotSupportedException($"Unsupported type: {flowAction}");
                    }
            }

            // Notifications are added and saved together in one call. If the save fails, the
            // exception stops the method before any job is queued.
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync();

            // Each saved notification becomes its own scheduled job. An empty list saves nothing
            // and queues nothing.
            foreach (var notification in notifications)
            {
                jobScheduler.Enqueue(notification);
            }
        }
    }
}
