/*
 * Hangfire job with two operations on a list of documents, each run inside one database
 * transaction that is committed only after the whole list has been handled. RunAsync undeletes
 * soft-deleted documents: it records a RestoreDocument event by the agent, clears IsDeleted,
 * rebuilds the document users from the flow actions, resets pending state and refreshes user
 * accesses for the document's subscription. RunRestoreStatusAsync lifts a canceled or expired
 * status. It either keeps the document expired, or recalculates its status and optionally drops
 * its expiration date.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
    public class RestoreDocumentsJob : BaseJob, IRestoreDocumentsJob
    {
        //dependency injecton
        private readonly AppDbContext dbContext;
        private readonly DocumentRepository documentRepository;
        private readonly UpdateUserAccessService updateUserAccessService;
        private readonly DocumentUserService documentUserService;
        private readonly DocumentService documentService;
        private readonly BusinessService business;
        private readonly FlowActionService flowActionService;

        public RestoreDocumentsJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            AppDbContext dbContext,
            DocumentRepository documentRepository,
            UpdateUserAccessService updateUserAccessService,
            DocumentUserService documentUserService,
            DocumentService documentService,
            BusinessService business,
            FlowActionService flowActionService) : base(loggerFactory, executionLocator)
        {
            this.dbContext = dbContext;
            this.documentRepository = documentRepository;
            this.updateUserAccessService = updateUserAccessService;
            this.business = business;
            this.documentUserService = documentUserService;
            this.documentService = documentService;
            this.flowActionService = flowActionService;
        }

        #region jobs
        public async Task RunAsync(Guid agentId, IEnumerable<Guid> documentIds, IJobCancellationToken jct)
        {
            await base.RunAsync($"agentId: {agentId}, documentIds: {string.Join(',', documentIds)}", jct, ct => runAsync(agentId, documentIds, ct)
            );
        }

        public async Task RunRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, IJobCancellationToken jct)
        {
            await base.RunAsync($"restoreStatus agentId: {agentId}, removeExpirationDate: {removeExpirationDateForExpiredDocs}, documentIds: {string.Join(',', documentIds)}", jct, ct => runRestoreStatusAsync(agentId, documentIds, removeExpirationDateForExpiredDocs, ct)
            );
        }

        private async Task runAsync(Guid agentId, IEnumerable<Guid> documentIds, CancellationToken ct)
        {
            // Maps a subscription id to its accesses so GetSubAccessesToUpdateAsync runs once per
            // subscription. For example, ten documents spread over two subscriptions cost two
            // lookups instead of ten.
            var subscriptionAccessesCache = new Dictionary<Guid, List<SubscriptionAccessModel>>();

            var agent = await business.GetAgentAsync(agentId);

            // If any step throws, the using block disposes the transaction without CommitAsync, so
            // nothing written inside it is kept for any document in the list.
            using (var transaction = await dbContext.Database.BeginTransactionAsync())
            {
                foreach (var docId in documentIds)
                {
                    // includeDeleted is needed because the targets are soft-deleted rows;
                    // documents that turn out not to be deleted are skipped below.
                    var doc = await documentRepository.SelectByIdAsync(docId, includeDeleted: true, forUpdate: true);

                    if (doc.IsDeleted)
                    {
                        // Add event
                        await business.AddEventAsync(EventTypes.RestoreDocument, doc, agent);

                        // Modify document
                        doc.IsDeleted = false;
                        doc.UpdateDate = DateTimeOffset.Now;

                        // Update document users
                        documentUserService.UpdateDocumentUsersWithFlowAction(doc, doc.CreatedBy);
                        // Pending state is reset after the users have been rebuilt from the flow
                        // actions, with the document's creator passed in.
                        documentUserService.ResetPending(doc);

                        // Cache subscription accesses
                        var subscriptionAccesses = subscriptionAccessesCache.GetValueOrDefault(doc.SubscriptionId);
                        if (subscriptionAccesses == null)
                        {
                            subscriptionAccesses = await updateUserAccessService.GetSubAccessesToUpdateAsync(doc.SubscriptionId);
                            subscriptionAccessesCache.Add(doc.SubscriptionId, subscriptionAccesses);
                        }

                        // The service takes a list, so the single document is wrapped in one.
                        await updateUserAccessService.UpdateDocumentUsersAsync(new List<Document> { doc }, subscriptionAccesses);
                    }
                }

                await transaction.CommitAsync();
            }
        }

        private async Task runRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, CancellationToken ct)
        {
            var agent = await business.GetAgentAsync(agentId);

            // Unlike RunAsync, each changed document is saved with SaveChangesAsync inside the
            // loop, but the transaction still commits only once, after the loop.
            using (var transaction = await dbContext.Database.BeginTransactionAsync())
            {
                foreach (var docId in documentIds)
                {
                    var doc = await documentRepository.SelectByIdAsync(docId);

                    // Documents that are neither canceled nor expired are skipped and get no
                    // event.
                    if (doc.IsCanceled || doc.IsExpired)
                    {
                        await business.AddEventAsync(EventTypes.RestoreStatus, doc, agent);
                        doc.UpdateDate = DateTimeOffset.Now;

                        // Clears the reason for the last status change and who made it.
                        doc.StatusUpdateReason = null;
                        doc.StatusUpdatedById = null;

                        // A document counts as expired when its stored status is Expired or its
                        // expiration date has passed, even if it is canceled. For example, a
                        // canceled document whose ExpirationDate was yesterday is treated as
                        // expired.
                        var isManualExpiration = doc.Status == DocumentStatus.Expired || (doc.ExpirationDate != null && DateTimeOffset.Now > doc.ExpirationDate);

                        // Without permission to drop the date, such a document goes back to
                        // Expired with a SetAsExpired event rather than to its former state.
                        if (isManualExpiration && !removeExpirationDateForExpiredDocs)
                        {
                            doc.Status = DocumentStatus.Expired;
                            business.AddEvent(EventTypes.SetAsExpired, doc);
                        }
                        else
                        {
                            // Otherwise the status is derived again from the document's current
                            // state and its pending state is reset.
                            documentService.RecalculateDocumentStatus(doc);
                            documentUserService.ResetPending(doc);

                            if (isManualExpiration && removeExpirationDateForExpiredDocs)
                            {
                                // The event is written before ExpirationDate is cleared so its
                                // text still holds the old date; ExpireDocumentJobId is cleared
                                // together with the date.
                                await business.AddEventAsync(EventTypes.RemoveExpirationDate, doc, agent, $"Old expiration date: {doc.ExpirationDate}");
                                doc.ExpirationDate = null;
                                doc.ExpireDocumentJobId = null;
                            }
                        }
                        await dbContext.SaveChangesAsync();
                    }
                }
                await transaction.CommitAsync();
            }
        }
        #endregion
    }
}
