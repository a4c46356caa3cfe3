/*
 * Approves or refuses a batch of documents for one user and returns one result per requested
 * document id. The user comes from the request's agent, or from a decoded batch ticket, which also
 * limits which documents may be acted on. Each document is handled in its own database
 * transaction, so one failure does not undo the others. When pending-action notifications are not
 * sent individually, a single batch notification is sent afterwards for the documents that
 * succeeded.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Notifications;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService (ILogger<DocumentService> logger, ApiExceptionBuilder exception,
                                      IStringLocalizer<ErrorModelResource> errorLocalizer, DocumentServiceBusiness business,
                                      ApplicationDbContext dbContext, IDocumentRepository documentRepository,
                                      DocumentLibraryRepository documentLibraryRepository,
                                      OrganizationRepository organizationRepository,
                                      LogService2 logService, IOptions<MailConfig> mailConfig,
                                      IClipboardFlowActionTicketProvider flowActionTicketProvider,
                                      ActionsConfiguration actionsConfiguration,
                                      SignaturesConfiguration signaturesConfiguration,
                                      IOptions<BatchesConfiguration> batchesConfig, PkiConfig pkiConfig, IPeopleConnectorService peopleService,
                                      NotificationService notificationService,
                                      ApproverEmailService approverEmailService,
                                      ApproverWhatsAppService approverWhatsAppService,
                                      UserRepository userRepository,
                                      OrganizationService organizationService,
                                      OrganizationGeneralConfig organizationGeneralConfig,
                                      IHostEnvironment environment,
                                      IResourceLoader resourceLoader, StatisticsConfiguration statisticsConfiguration,
                                      IConfiguration configuration, AppSettingsNotificationsConfigDataSource appSettingsNotificationsConfigDataSource)
    : SignedDocumentsSiteService(logger, exception, errorLocalizer, business, logService, mailConfig, actionsConfiguration, peopleService,
                                 flowActionTicketProvider, signaturesConfiguration, documentRepository, dbContext)
{
    // An empty or null reason approves each document, and a non-empty reason refuses each with
    // that reason. Per-document failures are reported in the returned list rather than thrown;
    // only failing to resolve the user throws.
    public async Task<List<BatchItemResultModel>> ApproveBatchAsync(string? ticket, List<Guid> documentIds,
                                                                    string? reason, bool disableNotifications)
    {
        // This is the default acting user; a non-empty ticket replaces it, even with null when the
        // ticket's user id is not found.
        User? ticketUser = business.UserAgentIfAny();
        HashSet<Guid>? ticketDocIds = null;
        var ticketIsCentralized = false;
        if (!string.IsNullOrEmpty(ticket))
        {
            BatchFlowActionTicketDto data = await flowActionTicketProvider.DecodeBatchAsync(ticket, true);
            User? user = await userRepository.SelectByIdAsync(data.UserId);
            ticketUser = user;
            // Only documents listed in the ticket's flow actions may be processed; without a
            // ticket this stays null and no document is filtered out.
            ticketDocIds = data.FlowActions.Select(a => a.DocumentId).ToHashSet();
            // Refusals through a centralized ticket get an extra subscription check further down.
            ticketIsCentralized = data.CentralizedOrigin != null;
        }

        // Resolving the user happens before any document is touched, so a NotFound here aborts the
        // whole batch with no partial results.
        User user2 = await getOrInitializeUserAsync(ticketUser) ?? throw exception.Api(ErrorCodes.NotFound);
        bool notifyIndividually = !batchesConfig.Value.NotifyPendingActionsIndividually || disableNotifications;
        List<BatchItemResultModel> list = new List<BatchItemResultModel>();
        foreach (Guid docId in documentIds)
        {
            // Documents outside the ticket's set get an error entry without opening a transaction
            // or loading the document.
            if (ticketDocIds != null && !ticketDocIds.Contains(docId))
            {
                list.Add(new BatchItemResultModel
                {
                    Id = docId,
                    ErrorMessage = errorLocalizer[ErrorCodes.DocumentIsNotAssociatedWithTicket.ToString()].ToString()
                });
            }
            else
            {
                try
                {
                    // Disposing the transaction without reaching CommitAsync rolls back whatever
                    // ApproveAsync or refuseAsync wrote, both on a thrown exception and when the
                    // user has no action on the document.
                    await using (var transaction = await dbContext.Database.BeginTransactionAsync())
                    {
                        Document document = await documentRepository.SelectByIdAsync(docId);
                        // A direct Approver entry for the user wins; only when none exists is the
                        // first ApproverRule containing the user among its rule users taken.
                        FlowAction flowAction = document.FlowActions.OfType<Approver>().FirstOrDefault((Approver a) => a.User!.Id == user2.Id) ?? (FlowAction)document.FlowActions.OfType<ApproverRule>().FirstOrDefault((ApproverRule a) => a.ApproverRuleUsers.Any((ApproverRuleUser u) => u.User!.Id == user2.Id));
                        if (flowAction != null)
                        {
                            // This is null for a direct Approver and the matching rule user's id
                            // for an ApproverRule; refuseAsync receives it.
                            Guid? approverRuleUserId = (flowAction as ApproverRule)?.ApproverRuleUsers.FirstOrDefault((ApproverRuleUser u) => u.User!.Id == user2.Id)?.Id;
                            if (string.IsNullOrEmpty(reason))
                            {
                                await ApproveAsync(document, flowAction, user2, null, null, disableNotifications, notifyIndividually);
                            }
                            else
                            {
                                if (ticketIsCentralized)
                                {
                                    // This check runs before refuseAsync, so a refusal it rejects
                                    // throws, is caught below and leaves nothing written for this
                                    // document.
                                    await assertCentralizedLinkAllowsRefusalAsync(document.SubscriptionId);
                                }

                                await refuseAsync(document, user2, reason, flowAction, notifyIndividually, approverRuleUserId);
                            }

                            // Success is recorded only after the commit, so a failed commit is
                            // reported as an error for this document.
                            await transaction.CommitAsync();
                            list.Add(new BatchItemResultModel
                            {
                                Id = docId,
                                Success = true
                            });
                        }
                        else
                        {
                            list.Add(new BatchItemResultModel
                            {
                                Id = docId,
                                ErrorMessage = errorLocalizer[ErrorCodes.DocumentIsForOtherUser.ToString()].ToString()
                            });
                        }
                    }
                }
                catch (ApiException ex)
                {
                    logger.LogTrace(ex, "API error while processing approval for document {DocId} user {UserId}", docId, user2.Id);
                    list.Add(new BatchItemResultModel
                    {
                        Id = docId,
                        ErrorMessage = ex.ErrorMessage
                    });
                }
                catch (Exception exception)
                {
                    // Any other error is logged and reported with the generic localized Unknown
                    // message, and the batch continues.
                    logger.LogError(exception, "Error while processing approval for document {DocId} user {UserId}", docId, user2.Id);
                    list.Add(new BatchItemResultModel
                    {
                        Id = docId,
                        ErrorMessage = errorLocalizer[ErrorCodes.Unknown.ToString()].ToString()
                    });
                }
            }
        }

        // With individual notification turned off in configuration and notifications not disabled
        // by the caller, one combined notification is sent here.
        if (!batchesConfig.Value.NotifyPendingActionsIndividually && !disableNotifications)
        {
            try
            {
                // For example, three requested ids where the first and third succeed give a two-id
                // list in request order.
                List<Guid> notifyDocIds = list.FindAll((BatchItemResultModel r) => r.Success).ConvertAll((BatchItemResultModel s) => s.Id);
                // When nothing succeeded, no notification request is sent.
                if (notifyDocIds.Count > 0)
                {
                    await notificationService.BatchNotificationAsync(new BatchNotificationRequest
                    {
                        DocumentIds = notifyDocIds,
                        ActionType = (string.IsNullOrEmpty(reason) ? DocumentBatchActionTypes.Approve : DocumentBatchActionTypes.ApproveRejection)
                    }, user2);
                }
            }
            catch (Exception ex2)
            {
                // A notification failure is only logged; the per-document results already gathered
                // are still returned unchanged.
                logger.LogError(ex2, "An error occurred while trying to notify the flow participants");
            }
        }

        // The list has one entry per input id, in input order, so a repeated id yields repeated
        // entries.
        return list;
    }
}
