/*
 * Approves or refuses a batch of documents for one user, running each document in its own database
 * transaction and collecting one result entry per requested id. The acting user is either the
 * current agent or, when a ticket is given, the user the ticket names. Each document is resolved
 * to the user's approver action or approver rule, then passed to ApproveAsync when the reason is
 * empty, or to refuseAsync otherwise. Per-document failures become error entries rather than
 * stopping the loop. When configuration asks for aggregated notifications, a single batch
 * notification covering the successful documents is sent after the loop.
 */
using System.Diagnostics.CodeAnalysis;
using Hangfire;
using Hangfire.Server;
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Api.Models.Requests;
using Melsano.Datavalid.Api.Models.Responses;
using Melsano.Pki;
using Melsano.Pki.Pdf;
using Melsano.Scanner.Client;
using Melsano.Scanner.Client.Model;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Lists;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Api.Notifications.Modals;
using Melsano.Signer.Api.Responses;
using Melsano.Signer.Api.Share;
using Melsano.Signer.Api.Share.NotificationModal;
using Melsano.Signer.Api.Signatures.Notifications;
using Melsano.Signer.Site.Business.Helpers;
using Melsano.Signer.Site.Business.Helpers.Factories;
using Melsano.Signer.Site.Business.Rules.IO;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Configuration;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Classes.Log;
using Melsano.Signer.Site.Config;
using Melsano.Signer.Site.Data;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Interfaces;
using Melsano.Signer.Site.Entities.SysAdminModels;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Mailer;
using Melsano.Signer.Site.Middleware;
using Melsano.Signer.Site.Security.Filters;
using Melsano.Signer.Site.ViewModel;
using Melsano.Signer.Site.ViewModel.Account;
using Melsano.Signer.Site.ViewModel.Research;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using GraphUser = Microsoft.Graph.Models.User;

namespace Melsano.Signer.Site.Business {
	public partial class DocumentService {
        /// <summary>
        /// Approve or refuse a batch of documents, optionally using a ticket issued by the site.
        /// For each document, the user's approval or refusal is processed.
        /// </summary>
        /// <param name="ticket">The multi flow action ticket</param>
        /// <param name="disableNotifications">Boolean value that inform if the application needs to disable notifications that this will cause.</param>
        /// <param name="reason">The reason for the refusal; when empty, the documents are approved.</param>
        /// <param name="documentIds">The list of document ids that need to be approved.</param>
        /// <returns>The item list with the result of the process.</returns>
        /// <exception cref="ApiException">Thrown when the agent is not found or the user is not found.</exception>
        public async Task<List<BatchItemResultModel>> ApproveBatch(string ticket, bool disableNotifications, string reason, List<Guid> documentIds) {
            var agent = business.AgentIfAny();
            if (!string.IsNullOrEmpty(ticket)) {
                // A ticket takes precedence over the current agent; if its user id finds no user,
                // the agent becomes null and the NotFound check below throws.
                var ticketData = await flowActionTicketProvider.DecodeMultiAsync(ticket, true);
                var user = await userRepository.SelectByIdAsync(ticketData.UserId);
                agent = user;
            }

            if (agent == null) throw exception.Api(ErrorCodes.NotFound);


            var user2 = await GetOrInitializeUserAsync(agent);
            // True unless the configuration notifies individually and notifications are enabled;
            // for example, NotifyPendingActionsIndividually = true with disableNotifications =
            // false gives false, so the per-document calls run their individual path.
            var batchMethod = !batchesConfig.Value.NotifyPendingActionsIndividually || disableNotifications;
            var result = new List<BatchItemResultModel>();
            foreach (var documentId in documentIds) {
                try {
                    // Each document gets its own transaction, so a failure on one document does
                    // not undo documents already committed; leaving the block without CommitAsync
                    // disposes the transaction uncommitted.
                    await using var dbTransaction = await dbContext.Database.BeginTransactionAsync();
                    var doc = await documentRepository.SelectByIdAsync(documentId);
                    // Only an approver entry for this user that has not already refused is
                    // eligible; the first match is taken.
                    var approver = (Approver)doc.FlowActions.OfType<Approver>().FirstOrDefault(b => b.User!.Id == user2.Id && b.Decision != Decision.Refused);
                    var rule = ( ApproverRule?)doc.FlowActions.OfType<ApproverRule>().FirstOrDefault(b => b.ApproverRuleUsers.Any(um => um.User.Id == user2.Id));
                    // The user is neither a direct approver nor a member of an approver rule, so
                    // an error entry is recorded without touching the document.
                    if (approver == null && rule == null) {
                        result.Add(new BatchItemResultModel {
                            Id = documentId,
                            ErrorMessage = errorLocalizer[ErrorCodes.NotApproverForDocument.ToString()].ToString()
                        });
                        continue;
                    }

                    // A direct approver entry is preferred over a rule when both exist.
                    var flowAction = (FlowAction)approver! ?? rule!;
                    // Set only when the chosen action is a rule: the id of this user's membership
                    // entry in that rule, passed to refuseAsync; null for a direct approver.
                    var ruleUserId = (flowAction as ApproverRule)?.ApproverRuleUsers.FirstOrDefault(x => x.User!.Id == user2.Id)?.Id;

                    // An empty or null reason means approval; any non-empty reason means refusal.
                    if (string.IsNullOrEmpty(reason)) {
                        await ApproveAsync(
                            document: doc,
                            flowAction: flowAction,
                            approverUser: user2,
                            toBeIssued: null,
                            actionTicketData: null,
                            disableNotifications: disableNotifications,
                            batchMethod: batchMethod
                        );
                    } else {
                        await refuseAsync(doc, user2, reason, flowAction, batchMethod, ruleUserId);
                    }

                    // The success entry is added only after the commit, so a commit failure is
                    // reported through the catch blocks instead.
                    await dbTransaction.CommitAsync();
                    result.Add(new BatchItemResultModel {
                        Id = documentId,
                        Success = true
                    });
                } catch (ApiException ex) {
                    // ApiException messages are passed to the caller as they are and logged only
                    // at trace level.
                    logger.LogTrace(ex, "API error while processing approval for document {DocId} user {UserId}", documentId, user2.Id);
                    result.Add(new BatchItemResultModel {
                        Id = documentId,
                        ErrorMessage = ex.ErrorMessage
                    });
                } catch (Exception ex) {
                    // Any other exception is logged as an error, and the caller receives the
                    // localized message for this fixed error code instead of the exception text.
                    logger.LogError(ex, "Error while processing approval for document {DocId} user {UserId}", documentId, user2.Id);
                    result.Add(new BatchItemResultModel {
                        Id = documentId,
                        ErrorMessage = errorLocalizer[ErrorCodes.SigningTicketEncode.ToString()].ToString()
                    });
                }
            }

            // The aggregated notification runs exactly when batchMethod was true because of
            // configuration, not because notifications were disabled.
            if (!batchesConfig.Value.NotifyPendingActionsIndividually && !disableNotifications) {
                try {
                    // Only documents that succeeded are included; when none did, no notification
                    // is sent.
                    var documentsIds = result.FindAll(r => r.Success).ConvertAll(s => s.Id);
                    if (documentsIds.Count > 0) {
                        await notificationService.BatchNotificationAsync(
                            new BatchNotificationRequest {
                                ActionType = string.IsNullOrEmpty(reason)
                                    ? DocumentBatchActionTypes.Approve
                                    : DocumentBatchActionTypes.Refuse,
                                DocumentIds = documentsIds
                            }, user2);
                    }
                } catch (Exception ex) {
                    // A notification failure is logged and does not change the per-document
                    // results already collected.
                    logger.LogError(ex, "An error occurred while trying to notify the flow participants");
                }
            }

            // The list holds exactly one entry per input id, in input order, including repeated
            // ids.
            return result;
        }
	}
}
