/*
 * Recomputes which agents hold folder accesses and document-user rows within a subscription, based
 * on folder access entries, subscription roles and the owner of a personal subscription. Callers
 * can recompute by document ids, for one folder, for every user of a subscription, or for a single
 * user of a subscription. Each path gathers subscription accesses first, then updates folder
 * accesses, then walks documents page by page. On each page it sets the UserHasFolderAccess and
 * UserHasSubscriptionAccess flags, adds missing DocumentUser rows and drops rows left with no
 * access. Every page is saved through the shared AppDbContext, and paging stops on an empty page
 * or after MaxIterations pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Holds no state of its own beyond injected services; every change goes through the one
/// AppDbContext and is persisted by the SaveChangesAsync calls inside each method.
/// </summary>
public class UpdateUserAccessService
{
    private readonly AppDbContext dbContext;
    private readonly FolderRepository folderRepository;
    private readonly SubscriptionAccessRepository subscriptionAccessRepository;
    private readonly DocumentRepository documentRepository;
    private readonly RoleAuthorizationService roleAuthService;
    private readonly UserRepository userRepository;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly ModelConverter mc;
    private readonly FolderAccessRepository folderAccessRepository;
    private readonly ILogger<UpdateUserAccessService> logger;
    /// <summary>
    /// Upper bound on pages for every paging loop here; with a configured page size of 500 a single
    /// run touches at most 5,000,000 rows.
    /// </summary>
    private const int MaxIterations = 10000;

    public UpdateUserAccessService(AppDbContext dbContext, FolderRepository folderRepository,
        SubscriptionAccessRepository subscriptionAccessRepository, DocumentRepository documentRepository,
        RoleAuthorizationService roleAuthService, UserRepository userRepository,
        IOptions<AppGeneralConfig> appGeneralConfig, ModelConverter mc,
        FolderAccessRepository folderAccessRepository, ILogger<UpdateUserAccessService> logger)
    {
        this.dbContext = dbContext;
        this.folderRepository = folderRepository;
        this.subscriptionAccessRepository = subscriptionAccessRepository;
        this.documentRepository = documentRepository;
        this.roleAuthService = roleAuthService;
        this.userRepository = userRepository;
        this.appGeneralConfig = appGeneralConfig;
        this.mc = mc;
        this.folderAccessRepository = folderAccessRepository;
        this.logger = logger;
    }

    /// <summary>
    /// Groups the loaded documents by SubscriptionId so subscription accesses are fetched once per
    /// subscription rather than once per document. The two-argument overload reads
    /// doc.Folder.FolderAccesses, so the repository query must load folders with their accesses as
    /// well as DocumentUsers.
    /// </summary>
    public async Task UpdateDocumentUsersAsync(IEnumerable<Guid> documentIds)
    {
        List<Document> documents = await documentRepository.SelectByIdsToUpdateDocumentUsersAsync(documentIds);

        var documentsPerSubscription = documents.GroupBy(d => d.SubscriptionId);

        foreach (var subscriptionDocuments in documentsPerSubscription)
        {
            var subscriptionAccess = documents.Any()
                ? await GetSubAccessesToUpdateAsync(subscriptionDocuments.Key)
                : new List<SubscriptionAccessModel>();
            await UpdateDocumentUsersAsync(subscriptionDocuments.ToList(), subscriptionAccess);
        }
    }

    /// <summary>
    /// Folder flags are set before subscription flags, and each step prunes rows that have no
    /// access at that moment. A user pruned in the first step can come back as a new DocumentUser
    /// row in the second. Both steps are saved together in one SaveChangesAsync.
    /// </summary>
    public async Task UpdateDocumentUsersAsync(List<Document> documents,
        List<SubscriptionAccessModel> subscriptionAccesses)
    {
        updateDocumentUserHasFolderAccess(documents);
        updateDocumentUserHasSubscriptionAccess(documents, subscriptionAccesses);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rebuilds one folder's access list, then pages through the folder's documents. With
    /// updateDocuments true, each document's SubscriptionId is overwritten with the folder's before
    /// flags are computed.
    /// </summary>
    public async Task UpdateFolderAccessesAsync(Guid folderId, bool updateDocuments = false)
    {
        Folder folder = await folderRepository.SelectByIdToUpdateAccessAsync(folderId);

        var subscriptionAccess = await GetSubAccessesToUpdateAsync(folder.SubscriptionId);

        updateFolderAccess(folder, subscriptionAccess);

        // Paging is ordered by Id so pages are stable: with maxDocuments 100, page 2 skips 200
        // rows and reads rows 200–299.
        var maxDocuments = appGeneralConfig.Value.MaximumDocumentsRetrievedInFolderAccessUpdate;
        var page = 0;
        List<Document> documents;
        do
        {
            var query = dbContext.Documents.Where(d => d.FolderId == folderId)
                .OrderBy(d => d.Id)
                .Skip(page * maxDocuments)
                .Take(maxDocuments);
            documents = await query.ToListAsync();
            // Re-runs the same page query with Include so the DocumentUsers collections of the
            // already-tracked documents are filled before the helpers compare against them.
            await query.Include(d => d.DocumentUsers).LoadAsync();

            if (updateDocuments)
                documents.ForEach(d => d.SubscriptionId = folder.SubscriptionId);

            // The folder's freshly updated access list is passed explicitly, because these
            // documents are loaded without their Folder navigation.
            updateDocumentUserHasFolderAccess(documents, folder.FolderAccesses);
            updateDocumentUserHasSubscriptionAccess(documents, subscriptionAccess);

            await dbContext.SaveChangesAsync();

            page++;
        } while (documents.Count > 0 && page < MaxIterations);
    }

    /// <summary>
    /// Full recalculation for every user of the subscription: all folders first, so document folder
    /// flags are computed against the updated accesses.
    /// </summary>
    public async Task UpdateSubscriptionAccessesAsync(Guid subscriptionId)
    {
        List<SubscriptionAccessModel> subscriptionAccess = await GetSubAccessesToUpdateAsync(subscriptionId);

        await updateAllSubscriptionFolderAccessesAsync(subscriptionId, subscriptionAccess);

        var maxDocuments = appGeneralConfig.Value.MaximumDocumentsRetrievedInSubscriptionAccessUpdate;
        var page = 0;
        List<Document> documents;
        do
        {
            // The folder-access helper below is called without a list, so this repository query
            // must supply each document's Folder.FolderAccesses as well as its DocumentUsers.
            documents = await documentRepository.SelectBySubscriptionToUpdateDocumentUsersAsync(
                subscriptionId, page * maxDocuments, maxDocuments);

            updateDocumentUserHasFolderAccess(documents);
            updateDocumentUserHasSubscriptionAccess(documents, subscriptionAccess);

            await dbContext.SaveChangesAsync();

            page++;
        } while (documents.Count > 0 && page < MaxIterations);
    }

    /// <summary>
    /// Returns the stored accesses plus an in-memory Admin entry for the owner of a personal
    /// subscription; that entry is not saved. If the owner also has a stored row, two entries share
    /// one AgentId, and consumers match entries by AgentId.
    /// </summary>
    public async Task<List<SubscriptionAccessModel>> GetSubAccessesToUpdateAsync(Guid subscriptionId)
    {
        List<SubscriptionAccessModel> subAccesses = await subscriptionAccessRepository.SelectBySubscriptionIdAsync(subscriptionId);

        var owner = await userRepository.GetOwnerOfPersonalSubscriptionAsync(subscriptionId);
        if (owner != null)
        {
            subAccesses.Add(new SubscriptionAccessModel()
            {
                AgentId = owner.Id,
                SubscriptionId = subscriptionId,
                Roles = new List<Roles> { Roles.Admin }
            });
        }
        return subAccesses;
    }

    private async Task updateAllSubscriptionFolderAccessesAsync(Guid subscriptionId, List<SubscriptionAccessModel> subscriptionAccess)
    {
        var page = 0;
        var max = appGeneralConfig.Value.MaximumFoldersRetrievedInSubscriptionAccessUpdate;
        List<Folder> folders;
        do
        {
            folders = await folderRepository.SelectBySubscriptionToUpdateAccessAsync(subscriptionId, page * max, max, true);

            foreach (var folder in folders)
                updateFolderAccess(folder, subscriptionAccess);

            await dbContext.SaveChangesAsync();

            page++;
        } while (folders.Count > 0 && page < MaxIterations);
    }

    /// <summary>
    /// Syncs a folder's FolderAccesses with the subscription users whose roles grant
    /// CanManageSignersInFolders. Existing entries get that user's subscription roles or an empty
    /// list; unmatched users are appended as new entries. Entries with neither folder nor
    /// subscription roles are dropped, and FolderRoles are then recomputed. Example: user A with a
    /// folder role but no such permission keeps the entry with empty SubscriptionRoles, while user
    /// B with the permission and no entry gets a new one.
    /// </summary>
    private void updateFolderAccess(Folder folder, List<SubscriptionAccessModel> subscriptionAccess)
    {
        var subscriptionUsers = subscriptionAccess.Where(sa => roleAuthService.GetPermissionsFromRoles(sa.Roles).Any(p => p == Permissions.CanManageSignersInFolders))
            .ToList();

        foreach (var fa in folder.FolderAccesses)
        {
            // Every existing entry is stamped, even when its roles end up unchanged.
            fa.UpdateDate = DateTimeOffset.Now;
            var subUser = subscriptionUsers.FirstOrDefault(u => u.AgentId == fa.AgentId);
            if (subUser != null)
            {
                fa.SubscriptionRoles = folderAccessRepository.GetSubscriptionRoles(subUser);
                // Removing by AgentId also clears duplicate entries for the same agent, so the
                // AddRange below only creates entries for agents still unmatched.
                subscriptionUsers.RemoveAll(user => user.AgentId == fa.AgentId);
            }
            else
                fa.SubscriptionRoles = new List<Roles>();
        }

        folder.FolderAccesses.AddRange(subscriptionUsers.ConvertAll(user => folderAccessRepository.Create(folder.Id, user)));

        // Pruning uses FolderRoles as stored, before the recomputation below.
        folder.FolderAccesses.RemoveAll(fa => !fa.FolderRoles.Any() && !fa.SubscriptionRoles.Any());
        
        foreach (var fa in folder.FolderAccesses)
        {
            // Agent type defaults to User when the Agent navigation is not loaded.
            fa.FolderRoles = folderRepository.GetFolderRoles(fa.FolderRoles, fa.SubscriptionRoles, fa.Agent?.Type ?? AgentTypes.User);
        }
    }
    
    /// <summary>
    /// Single-user variant: for each page of folders it loads only this user's access rows and
    /// applies the per-folder rule, instead of rewriting every folder's full access list.
    /// </summary>
    private async Task updateAllSubscriptionFolderAccessesAsync(Guid subscriptionId, Guid userId, SubscriptionAccessModel subscriptionAccess)
    {
        var page = 0;
        var max = appGeneralConfig.Value.MaximumFoldersRetrievedInSubscriptionAccessUpdate;
        List<Folder> folders;
        do
        {
            logger.LogTrace($"Retrieving {max} folders (page {page}) for sub {subscriptionId} user {userId}");
            folders = await folderRepository.SelectBySubscriptionToUpdateAccessAsync(subscriptionId, page * max, max, false);
            logger.LogTrace($"Retrieved {folders.Count} folders (page {page}) for sub {subscriptionId} user {userId}");

            var folderIds = folders.ConvertAll(f => f.Id);
            var folderAccessesQuery = dbContext.FolderAccesses.Where(fa => folderIds.Contains(fa.FolderId) && fa.AgentId == userId);

            var folderAccesses = await folderAccessesQuery.ToListAsync();
            logger.LogTrace($"Retrieved {folderAccesses.Count} folder accesses for sub {subscriptionId} user {userId}");

            // Lookup by FolderId so each folder in the page resolves this user's access without
            // another query.
            var folderAccessesDictionary = folderAccesses.ToSafeDictionary(fa => fa.FolderId);

            logger.LogTrace($"Built folder accesses dictionary for sub {subscriptionId} user {userId}");

            foreach (var folder in folders)
                updateFolderAccess(folder, folderAccessesDictionary, subscriptionAccess);

            logger.LogTrace($"Updated folder accesses for {folders.Count} folders for sub {subscriptionId} user {userId}");

            await dbContext.SaveChangesAsync();

            logger.LogTrace($"Folder accesses updated for sub {subscriptionId} user {userId}");

            page++;
        } while (folders.Count > 0 && page < MaxIterations);
    }
    
    /// <summary>
    /// With the permission, a missing access is created and tracked, and the roles are refreshed
    /// either way. Without it, an existing access with no folder roles is deleted, while one that
    /// has folder roles keeps them and has its subscription roles recomputed. If there is no access
    /// and no permission, nothing changes.
    /// </summary>
    private void updateFolderAccess(Folder folder, Dictionary<Guid, FolderAccess> folderAccesses, SubscriptionAccessModel sa)
    {
        bool shouldHaveAccess = roleAuthService.GetPermissionsFromRoles(sa.Roles)
            .Any(p => p == Permissions.CanManageSignersInFolders);

        folderAccesses.TryGetValue(folder.Id, out var userAccess);
        
        if (shouldHaveAccess)
        {
            if (userAccess == null)
            {
                userAccess = folderAccessRepository.Create(folder.Id, sa);
                dbContext.FolderAccesses.Add(userAccess);
            }

            updateFolderAccessRoles(userAccess, sa);
        }
        else
        {
            if (userAccess != null)
            {
                if (!userAccess.FolderRoles.Any())
                    dbContext.FolderAccesses.Remove(userAccess);
                else
                {
                    updateFolderAccessRoles(userAccess, sa);
                }
            }
        }
    }

    private void updateFolderAccessRoles(FolderAccess folderAccess, SubscriptionAccessModel sa)
    {
        // Subscription roles are assigned first because GetFolderRoles takes them as input.
        folderAccess.SubscriptionRoles = folderAccessRepository.GetSubscriptionRoles(sa);
        folderAccess.FolderRoles = folderRepository.GetFolderRoles(folderAccess.FolderRoles, folderAccess.SubscriptionRoles, folderAccess.Agent?.Type ?? AgentTypes.User);
    }
    
    /// <summary>
    /// Sets UserHasFolderAccess on every document user, adds users who have folder access but no
    /// row yet, then prunes rows with no remaining access.
    /// </summary>
    private void updateDocumentUserHasFolderAccess(
        List<Document> documents,
        List<FolderAccess> folderAccesses = null)
    {
        foreach (var doc in documents)
        {
            if (doc.FolderId is not null)
            {
                // When folderAccesses is null, each document's own Folder.FolderAccesses must be
                // loaded, so callers that pass nothing must include them. API keys (applications) never become
                // document users through folder access.
                var usersWithFolderAccess = (folderAccesses ?? doc.Folder.FolderAccesses)
                    .Where(fa => fa.Agent?.Type != AgentTypes.Application)
                    .Select(fa => fa.AgentId)
                    .ToList();

                foreach (var du in doc.DocumentUsers)
                {
                    // Matched users are taken off the list, so whatever remains afterwards are
                    // agents with folder access but no DocumentUser row.
                    if (usersWithFolderAccess.Contains(du.UserId))
                    {
                        du.UserHasFolderAccess = true;
                        usersWithFolderAccess.RemoveAll(userId => userId == du.UserId);
                    }
                    else
                    {
                        du.UserHasFolderAccess = false;
                    }
                }

                // New rows copy the document's status and update date and have only the folder
                // flag set.
                doc.DocumentUsers.AddRange(
                    usersWithFolderAccess
                        .ConvertAll(userId => new DocumentUser()
                        {
                            UserId = userId,
                            DocumentId = doc.Id,
                            UserHasFolderAccess = true,
                            DocumentStatusCode = doc.StatusCode,
                            DocumentUpdateDateUtc = doc.UpdateDateUtc
                        }));
            }
            else
            {
                // A document outside any folder grants no folder access to anyone.
                doc.DocumentUsers.ForEach(du => du.UserHasFolderAccess = false);
            }
            
            removeDocumentUsersThatLostAllAccess(doc);
        }
    }

    private bool canViewDocumentBecauseOfSubscriptionAccess(Document doc, SubscriptionAccessModel sa)
    {
        return canViewDocumentBecauseOfSubscriptionAccess(sa, doc.CreatedById);
    }
    
    /// <summary>
    /// Access through the subscription comes from a role granting CanSeeSignerKeysOfDocuments, or
    /// from being the document's creator while holding at least one role. Example: a creator with
    /// an empty Roles list gets false.
    /// </summary>
    private bool canViewDocumentBecauseOfSubscriptionAccess(SubscriptionAccessModel sa, Guid createdById)
    {
        return roleAuthService.GetPermissionsFromRoles(sa.Roles)
                   .Any(p => p == Permissions.CanSeeSignerKeysOfDocuments)
               || (sa.Roles.Any() && createdById == sa.AgentId);
    }

    /// <summary>
    /// Same pattern as the folder pass, driven by subscription roles: flags are set, missing users
    /// are added with only the subscription flag, and rows with no access are pruned.
    /// </summary>
    private void updateDocumentUserHasSubscriptionAccess(List<Document> documents, List<SubscriptionAccessModel> subscriptionAccess)
    {
        foreach (var doc in documents)
        {
            var usersWithSubscriptionAccess = subscriptionAccess
                .Where(sa => canViewDocumentBecauseOfSubscriptionAccess(doc, sa))
                .Select(sa => sa.AgentId)
                .ToList();

            foreach (var du in doc.DocumentUsers)
            {
                if (usersWithSubscriptionAccess.Contains(du.UserId))
                {
                    du.UserHasSubscriptionAccess = true;
                    usersWithSubscriptionAccess.RemoveAll(userId => userId == du.UserId);
                }
                else
                {
                    du.UserHasSubscriptionAccess = false;
                }
            }

            doc.DocumentUsers.AddRange(
                usersWithSubscriptionAccess
                    .ConvertAll(userId => new DocumentUser()
                        {
                            UserId = userId,
                            DocumentId = doc.Id,
                            UserHasSubscriptionAccess = true,
                            DocumentStatusCode = doc.StatusCode,
                            DocumentUpdateDateUtc = doc.UpdateDateUtc
                        }));
            
            removeDocumentUsersThatLostAllAccess(doc);
        }
    }

    /// <summary>
    /// A row survives while any of the flow action, folder access or subscription access flags is
    /// set.
    /// </summary>
    private bool canDeleteDocumentUser(DocumentUser du) =>
        !du.UserHasFlowAction && !du.UserHasFolderAccess && !du.UserHasSubscriptionAccess;

    private void removeDocumentUsersThatLostAllAccess(Document doc)
    {
        doc.DocumentUsers.RemoveAll(canDeleteDocumentUser);
    }
    
    
    /// <summary>
    /// Recomputes folder accesses and document users for one user only. When no access row is
    /// stored, the model has Admin if the user owns the personal subscription and no roles
    /// otherwise. With no roles, subscription access is always false, so only folder accesses with
    /// folder roles and rows with a flow action or a folder access survive.
    /// </summary>
    public async Task UpdateSubscriptionAccessAsync(Guid subscriptionId, Guid userId, CancellationToken ct)
    {
        logger.LogTrace($"Starting {nameof(UpdateSubscriptionAccessAsync)} for sub {subscriptionId} user {userId}");

        var subscriptionAccessEntity = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscriptionId, userId);

        SubscriptionAccessModel subscriptionAccess;
        if (subscriptionAccessEntity == null)
        {
            var owner = await userRepository.GetOwnerOfPersonalSubscriptionAsync(subscriptionId);
            subscriptionAccess = new SubscriptionAccessModel()
            {
                AgentId = userId,
                SubscriptionId = subscriptionId,
                Roles = owner != null && owner.Id == userId ? new List<Roles> { Roles.Admin } : new List<Roles>()
            };
        }
        else
        {
            subscriptionAccess = mc.ToModel(subscriptionAccessEntity);
        }

        logger.LogTrace($"Updating folder accesses for sub {subscriptionId} user {userId}");
        await updateAllSubscriptionFolderAccessesAsync(subscriptionId, userId, subscriptionAccess);

        logger.LogTrace($"Starting document user update for sub {subscriptionId} user {userId}");

        var totalDocs = 0;
        var maxDocuments = appGeneralConfig.Value.MaximumDocumentsRetrievedInSubscriptionAccessUpdate;
        var page = 0;
        List<DocumentFolderCreatorDto> documents;
        do
        {
            // Checked at the start of each page; pages already saved stay saved. The ct passed to
            // the queries and to the save can also end the run with an OperationCanceledException.
            if (ct.IsCancellationRequested)
            {
                logger.LogWarning($"Cancellation requested for sub {subscriptionId} user {userId}");
                break;
            }
            
            logger.LogTrace($"Retrieving {maxDocuments} documents (page {page}) for sub {subscriptionId} user {userId}");
            // Projects only the columns the flag computation needs, so documents themselves are
            // not tracked or changed here.
            documents = await dbContext.Documents.Where(d => d.SubscriptionId == subscriptionId)
                .OrderBy(d => d.Id)
                .Skip(page * maxDocuments)
                .Take(maxDocuments)
                .Select(d => new DocumentFolderCreatorDto
                {
                    Id = d.Id,
                    FolderId = d.FolderId,
                    CreatedById = d.CreatedById,
                    StatusCode = d.StatusCode,
                    UpdateDateUtc = d.UpdateDateUtc
                })
                .ToListAsync(ct);
            totalDocs += documents.Count;
            logger.LogTrace($"Retrieved {documents.Count} documents (page {page}) for sub {subscriptionId} user {userId}");

            // Deferred query over the page's distinct folder ids; the folder access query
            // translates it into a filter.
            var folderIds = documents
                .Where(d => d.FolderId.HasValue)
                .Select(d => d.FolderId!.Value)
                .Distinct();

            var folderAccessesQuery = dbContext.FolderAccesses.Where(fa =>
                folderIds.Contains(fa.FolderId) && fa.AgentId == userId);

            var folderAccesses = (await folderAccessesQuery.ToListAsync(ct)).ToSafeDictionary(fa => fa.FolderId);

            logger.LogTrace($"Retrieved {folderIds.Count()} folder accesses (page {page}) for sub {subscriptionId} user {userId}");
            logger.LogTrace($"Retrieving document users (page {page}) for sub {subscriptionId} user {userId}");
            
            var documentIds = documents.ConvertAll(d => d.Id);
            var documentUsers = (await dbContext.DocumentUsers
                    .Where(du => documentIds.Contains(du.DocumentId) && du.UserId == userId)
                    .ToListAsync(ct))
                .ToSafeDictionary(du => du.DocumentId);

            logger.LogTrace($"Retrieved {documentUsers.Count} document users (page {page}) for sub {subscriptionId} user {userId}");
            
            foreach (var doc in documents)
            {
                // Folder authorization only requires this user to have an access row on the
                // document's folder, whatever roles that row holds.
                var folderAuthorization = doc.FolderId.HasValue && folderAccesses.TryGetValue(doc.FolderId.Value, out var folderAccess);
                var subscriptionAuthorization = canViewDocumentBecauseOfSubscriptionAccess(subscriptionAccess, doc.CreatedById);

                // When the user has no row and neither authorization applies, documentUser stays
                // null and the document is skipped.
                if (!documentUsers.TryGetValue(doc.Id, out var documentUser))
                {
                    if (folderAuthorization || subscriptionAuthorization)
                    {
                        documentUser = new()
                        {
                            UserId = userId,
                            DocumentId = doc.Id,
                            DocumentStatusCode = doc.StatusCode,
                            DocumentUpdateDateUtc = doc.UpdateDateUtc
                        };
                        dbContext.DocumentUsers.Add(documentUser);
                    }
                }

                // A new row always has at least one flag set and is never deleted at once; an
                // existing row with both flags false and no flow action is removed.
                if (documentUser != null)
                {
                    documentUser.UserHasFolderAccess = folderAuthorization;
                    documentUser.UserHasSubscriptionAccess = subscriptionAuthorization;
                    if (canDeleteDocumentUser(documentUser))
                    {
                        dbContext.DocumentUsers.Remove(documentUser);
                    }
                }
            }
            
            logger.LogTrace($"Updated document users (page {page}) for sub {subscriptionId} user {userId}");
            
            // Each page's inserts, updates and deletes are saved before the next page is read.
            await dbContext.SaveChangesAsync(ct);
            
            logger.LogTrace($"Persisted document user updates for {documents.Count} documents (page {page}) for sub {subscriptionId} user {userId}");

            page++;
        } while (documents.Count > 0 && page < MaxIterations);
        
        logger.LogTrace($"Finished updates for sub {subscriptionId} user {userId}. Total docs: {totalDocs}");
    }
}
