/*
 * Restores a document either from the deleted state or from a canceled or expired status, and
 * reports the outcome in a DocumentRestorationResultModel. Undeleting logs an event, clears the
 * deleted flag, reattaches the document to its folder if that folder still exists, refreshes
 * document users and subscription access, and expires the document at once if its expiration date
 * has passed. Status restoration logs an event, clears the status reason, and then either keeps
 * Expired or recalculates the status, optionally dropping the expiration date, before saving. Only
 * the status path calls SaveChangesAsync here.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business;

public class DocumentRestoreService
{
    private readonly AppDbContext dbContext;
    private readonly UpdateUserAccessService updateUserAccessService;
    private readonly DocumentUserService documentUserService;
    private readonly DocumentService documentService;
    private readonly FolderRepository folderRepository;
    private readonly BusinessService business;
    private readonly ITimeService timeService;
    private readonly ExceptionBuilder exception;

    public DocumentRestoreService(
        AppDbContext dbContext,
        UpdateUserAccessService updateUserAccessService,
        DocumentUserService documentUserService,
        DocumentService documentService,
        FolderRepository folderRepository,
        BusinessService business,
        ITimeService timeService,
        ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.updateUserAccessService = updateUserAccessService;
        this.documentUserService = documentUserService;
        this.documentService = documentService;
        this.folderRepository = folderRepository;
        this.business = business;
        this.timeService = timeService;
        this.exception = exception;
    }

    /// <summary>
    /// Rejects documents that are not deleted. The caller passes a dictionary of subscription
    /// accesses that restoreAsync reads and fills.
    /// </summary>
    public async Task<DocumentRestorationResultModel> RestoreDeletedDocumentAsync(
        Document doc,
        Agent agent,
        Dictionary<Guid, List<SubscriptionAccessModel>> subscriptionAccessesCache)
    {
        if (!doc.IsDeleted)
            throw exception.Api(ErrorCodes.DOCUMENT_NOT_DELETED);

        // This is read before restoring because restoreFolderAsync sets DeletedFromFolderId to
        // null. For example, if the original folder 7 no longer exists, FolderId ends up null,
        // null differs from 7, and OriginalFolderNotFound becomes true.
        var originalFolderId = doc.DeletedFromFolderId;

        await restoreAsync(doc, agent, subscriptionAccessesCache);

        return new DocumentRestorationResultModel
        {
            Id = doc.Id,
            Success = true,
            Status = doc.Status,
            FolderName = doc.Folder?.Name,
            OriginalFolderNotFound = originalFolderId.HasValue && doc.FolderId != originalFolderId,
        };
    }

    /// <summary>
    /// The document must not be deleted, and it must be canceled or expired. PreviousStatus is
    /// captured before restoreStatusAsync changes Status.
    /// </summary>
    public async Task<DocumentRestorationResultModel> RestoreCanceledOrExpiredStatusAsync(
        Document doc,
        Agent agent,
        bool removeExpirationDateForExpiredDocs)
    {
        if (doc.IsDeleted)
            throw exception.Api(ErrorCodes.DOCUMENT_DELETED);

        if (!doc.IsCanceled && !doc.IsExpired)
            throw exception.Api(ErrorCodes.DOCUMENT_NO_RESTORE_STATUS);

        var previousStatus = doc.Status;

        var removedExpirationDate = await restoreStatusAsync(doc, agent, removeExpirationDateForExpiredDocs);

        return new DocumentRestorationResultModel
        {
            Id = doc.Id,
            Success = true,
            PreviousStatus = previousStatus,
            Status = doc.Status,
            RemovedExpirationDate = removedExpirationDate
        };
    }

    private async Task restoreAsync(
        Document doc,
        Agent agent,
        Dictionary<Guid, List<SubscriptionAccessModel>> subscriptionAccessesCache)
    {
        await business.AddEventAsync(EventTypes.DocumentRestoration, doc, agent);

        doc.IsDeleted = false;
        doc.UpdateDate = timeService.GetDateNow();

        await restoreFolderAsync(doc);

        documentUserService.UpdateDocumentUsersWithFlowAction(doc, doc.CreatedBy);
        documentUserService.ResetPending(doc);
        // The cache is keyed by subscription id and filled on a miss. Repeated calls that share
        // one dictionary load each subscription's accesses only once. Add cannot hit a duplicate
        // key, because it only runs after the lookup returned null.
        var subAccesses = subscriptionAccessesCache.GetValueOrDefault(doc.SubscriptionId);
        if (subAccesses == null)
        {
            subAccesses = await updateUserAccessService.GetSubAccessesToUpdateAsync(doc.SubscriptionId);
            subscriptionAccessesCache.Add(doc.SubscriptionId, subAccesses);
        }
        await updateUserAccessService.UpdateDocumentUsersAsync([doc], subAccesses);

        if (doc.ExpirationDate.HasValue)
        {
            // If the expiration date is already in the past, the Hangfire job "ExpireDocument" is not executed (it only runs once).
            // We need to run it now in this synchronous execution.
            if (doc.ExpirationDate.Value <= timeService.GetDateNow())
                await documentService.ExpireDocumentAsync(doc);
        }
    }

    /// <summary>
    /// An existing FolderId wins over DeletedFromFolderId. The folder is looked up within the
    /// document's subscription. If it is not found, the document is left with no folder and null
    /// FolderId and Folder.
    /// </summary>
    private async Task restoreFolderAsync(Document doc)
    {
        var folderId = doc.FolderId ?? doc.DeletedFromFolderId;
        doc.DeletedFromFolderId = null;
        var folder = folderId == null ? null
            : await folderRepository.SelectToUpdateAccessIfExistsAsync(folderId.Value, doc.SubscriptionId);
        doc.FolderId = folder?.Id;
        doc.Folder = folder;

        // The folder's update date is refreshed only when the document was actually placed back in
        // it.
        if (folder != null)
            folder.UpdateDate = timeService.GetDateNow();
    }

    private async Task<DateTimeOffset?> restoreStatusAsync(
        Document doc,
        Agent agent,
        bool removeExpirationDateForExpiredDocs)
    {
        DateTimeOffset? removedExpirationDate = null;

        await business.AddEventAsync(EventTypes.DocumentStatusRestoration, doc, agent);

        doc.UpdateDate = DateTimeOffset.Now;

        doc.StatusUpdateReason = null;
        doc.StatusUpdatedById = null;

        // A document counts as expired when its status is already Expired or its expiration date
        // has passed. For example, a canceled document whose expiration date was yesterday gives
        // true.
        var isExpired = (doc.Status == DocumentStatus.Expired)
            || ((doc.ExpirationDate.HasValue) && (DateTimeOffset.Now > doc.ExpirationDate.Value));

        // An expired document keeps the Expired status unless the caller asked to remove the
        // expiration date.
        if (isExpired && !removeExpirationDateForExpiredDocs)
        {
            doc.Status = DocumentStatus.Expired;
            business.AddEvent(EventTypes.SetExpirationDate, doc);
        }
        else
        {
            // When removal is requested, the status is recalculated from the document's state
            // instead of being restored to a stored value.
            documentService.RecalculateDocumentStatus(doc);
            documentUserService.ResetPending(doc);
            if (isExpired && removeExpirationDateForExpiredDocs)
            {
                // The event text is built before the date is nulled so that it records the old
                // value. That old value is also returned to the caller as RemovedExpirationDate.
                await business.AddEventAsync(
                    EventTypes.RemoveExpirationDateFromExpiredDoc,
                    doc,
                    agent,
                    $"Old expiration date: {doc.ExpirationDate}");
                removedExpirationDate = doc.ExpirationDate;
                doc.ExpirationDate = null;
                // The expire job id is cleared together with the date it belonged to.
                doc.ExpireDocumentJobId = null;
            }
        }

        // This persists every change the status path made to the document.
        await dbContext.SaveChangesAsync();

        return removedExpirationDate;
    }
}
