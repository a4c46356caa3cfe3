/*
 * Runs approval or refusal over many documents, one transaction per document, so one document's
 * failure never undoes another's and every id gets a result. A batch ticket switches the acting
 * user to the ticket's user and limits the batch to the ticket's documents. When configuration
 * turns individual pending-action notices off, the successful ids feed one batch notification at
 * the end.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Entities;
using ApiException = Melsano.Signer.Site.Classes.ApiException;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Approves (no reason) or refuses (with the reason) each document of a batch for the acting user, or for the
    /// user of a batch ticket (only the ticket's documents). One result per id, in order; each document in its own
    /// transaction. With individual notifications off, the successful documents get one batch notification.
    /// </summary>
    private async Task<List<BatchItemResultModel>> approveBatchAsync(List<Guid> documentIds, bool disableNotifications, string? reason, string? ticket)
    {
        var user = business.UserAgentIfAny();
        HashSet<Guid>? ticketDocIds = null;
        var ticketIsCentralized = false;
        // With a ticket, the decoded ticket user replaces the signed-in user even when one is
        // signed in.
        if (!string.IsNullOrEmpty(ticket))
        {
            var data = await flowActionTicketProvider.DecodeBatchAsync(ticket, true);
            user = await userRepository.SelectByIdAsync(data.UserId);
            ticketDocIds = data.FlowActions.Select(a => a.DocumentId).ToHashSet();
            ticketIsCentralized = data.CentralizedOrigin != null;
        }

        // Without a user, the whole batch fails before any document is touched.
        if (user == null)
            throw exception.Api(ErrorCodes.NotFound);

        // Per-document pending-action notices are suppressed when configuration sends them in
        // batch or when the caller disables notifications.
        var disablePendingActionNotifications = !batchesConfig.Value.NotifyPendingActionsIndividually || disableNotifications;
        var results = new List<BatchItemResultModel>();
        foreach (var docId in documentIds)
        {
            if (ticketDocIds != null && !ticketDocIds.Contains(docId))
            {
                results.Add(new() { Id = docId, ErrorMessage = errorLocalizer[ErrorCodes.DocumentIsNotAssociatedWithTicket.ToString()] });
                continue;
            }

            try
            {
                // Each document gets its own transaction. Leaving the block without CommitAsync,
                // as on the continue below or on an exception, disposes it uncommitted, so nothing
                // done in it is committed.
                await using var transaction = await dbContext.Database.BeginTransactionAsync();
                var doc = await documentRepository.SelectByIdAsync(docId);
                // A direct approver action of the user wins over a rule that lists the user.
                var flowAction = doc.FlowActions.OfType<Approver>().FirstOrDefault(a => a.UserId == user.Id)
                    ?? (FlowAction?)doc.FlowActions.OfType<ApproverRule>().FirstOrDefault(a => a.ApproverRuleUsers.Any(u => u.UserId == user.Id));
                if (flowAction == null)
                {
                    results.Add(new() { Id = docId, ErrorMessage = errorLocalizer[ErrorCodes.DocumentIsForOtherUser.ToString()] });
                    continue;
                }

                // An empty reason counts as approval, the same as null.
                if (string.IsNullOrEmpty(reason))
                {
                    await ApproveAsync(doc, flowAction, user, null, null, disableNotifications, disablePendingActionNotifications);
                }
                else
                {
                    // Refusing under a ticket of centralized origin first runs the centralized
                    // refusal check for the document's subscription.
                    if (ticketIsCentralized)
                        await assertCentralizedLinkAllowsRefusalAsync(doc.SubscriptionId);
                    // A rule action supplies the id of the user's entry in that rule; a direct
                    // Approver action leaves it null.
                    var ruleUserId = (flowAction as ApproverRule)?.ApproverRuleUsers.FirstOrDefault(u => u.UserId == user.Id)?.Id;
                    await RefuseDocumentAsync(ruleUserId, flowAction, doc, user, reason, disablePendingActionNotifications);
                }

                await transaction.CommitAsync();
                results.Add(new() { Id = docId, Success = true });
            }
            catch (ApiException ex)
            {
                // API errors keep their own message and are only traced. Anything else is logged
                // as an error and reported as a generic server error. Either way the loop goes on
                // to the next id.
                logger.LogTrace(ex, "API error while processing approval for document {DocId} user {UserId}", docId, user.Id);
                results.Add(new() { Id = docId, ErrorMessage = ex.ErrorMessage });
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while processing approval for document {DocId} user {UserId}", docId, user.Id);
                results.Add(new() { Id = docId, ErrorMessage = errorLocalizer[ErrorCodes.SERVER_ERROR.ToString()] });
            }
        }

        if (!batchesConfig.Value.NotifyPendingActionsIndividually && !disableNotifications)
        {
            try
            {
                // Only successful ids are notified; for example, ids A, B and C with B failing
                // notify A and C. A notification failure is logged and leaves the results
                // unchanged.
                var notifyDocIds = results.FindAll(r => r.Success).ConvertAll(r => r.Id);
                if (notifyDocIds.Count > 0)
                {
                    await notificationService.BatchNotificationAsync(new BatchNotificationRequest
                    {
                        DocumentIds = notifyDocIds,
                        ActionType = string.IsNullOrEmpty(reason) ? DocumentBatchActionTypes.Approve : DocumentBatchActionTypes.Refuse,
                    }, user);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "An error occurred while trying to notify the flow participants");
            }
        }

        return results;
    }
}
