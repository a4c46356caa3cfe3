/*
 * Runs document restoration for a list of ids on behalf of an agent, through BaseJob's RunAsync
 * wrapper: one entry undoes deletion, the other undoes a canceled or expired status. Each private
 * worker loads the agent once, opens one database transaction, restores the qualifying documents
 * one by one and commits only after the whole list, so a failure partway commits none of the
 * list's changes.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class RestoreDocumentsJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, AppDbContext dbContext, DocumentRepository documentRepository, DocumentRestoreService documentRestoreService, BusinessService business) : BaseJob(loggerFactory, executionLocator), IRestoreDocumentsJob
{
    public async Task RunAsync(Guid agentId, IEnumerable<Guid> documentIds, IJobCancellationToken ct)
    {
        // The ids are written into the run description joined by commas, so the description grows
        // with the number of documents.
        await base.RunAsync($"agentId: {agentId}, documentIds: {string.Join(',', documentIds)}", ct, (ct) => runAsync(agentId, documentIds, ct), true);
    }

    public async Task RunRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, IJobCancellationToken ct)
    {
        await base.RunAsync($"restoreStatus agentId: {agentId}, removeExpirationDate: {removeExpirationDateForExpiredDocs}, documentIds: {string.Join(',', documentIds)}", ct, (ct) => runRestoreStatusAsync(agentId, documentIds, removeExpirationDateForExpiredDocs, ct), true);
    }

    private async Task runAsync(Guid agentId, IEnumerable<Guid> documentIds, CancellationToken ct)
    {
        // One cache is shared by all documents of this run and handed to each
        // RestoreDeletedDocumentAsync call.
        var subscriptionAccessesCache = new Dictionary<Guid, List<Api.Authorization.SubscriptionAccessModel>>();
        var agent = await business.GetAgentAsync(agentId);

        await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);

        foreach (var id in documentIds)
        {
            // includeDeleted: true is needed to load soft-deleted documents; ids that are no longer
            // deleted are skipped.
            var doc = await documentRepository.SelectByIdAsync(id, includeDeleted: true);
            if (doc.IsDeleted)
            {
                await documentRestoreService.RestoreDeletedDocumentAsync(doc, agent, subscriptionAccessesCache);
            }
        }

        // The commit comes only after the loop; if any restore throws, the transaction is disposed
        // uncommitted and EF Core rolls back the documents already restored.
        await transaction.CommitAsync(ct);
    }

    private async Task runRestoreStatusAsync(Guid agentId, IEnumerable<Guid> documentIds, bool removeExpirationDateForExpiredDocs, CancellationToken ct)
    {
        var agent = await business.GetAgentAsync(agentId);

        await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);

        foreach (var id in documentIds)
        {
            var doc = await documentRepository.SelectByIdAsync(id, includeDeleted: false);
            // Documents that are neither canceled nor expired are skipped without any log or
            // error.
            if (doc.IsCanceled || doc.IsExpired)
            {
                await documentRestoreService.RestoreCanceledOrExpiredStatusAsync(doc, agent, removeExpirationDateForExpiredDocs);
            }
        }

        await transaction.CommitAsync(ct);
    }
}
