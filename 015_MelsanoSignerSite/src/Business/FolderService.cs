/*
 * Manages folders inside subscriptions: paginated listing, creation, renaming with access-entry
 * edits, moves between parents or subscriptions, and deletion that either soft-deletes or
 * relocates the folder's documents and templates. Subscription checks go through
 * SubscriptionService and folder permissions through RoleAuthorizationService. Changes are tracked
 * on the shared AppDbContext. UpdateAsync, MoveAsync and DeleteAsync commit with SaveChangesAsync
 * before they enqueue a background job or send a webhook. The two GetOrCreateFolderToAddDocAsync
 * overloads pick the target folder, and may create it; MoveAsync and DeleteAsync use them to find
 * a destination.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Scoped service that every folder operation goes through. Mutating methods change tracked
    /// entities and depend on dbContext to persist them.
    /// </summary>
    public class FolderService
    {
        private readonly Microsoft.Extensions.Logging.ILogger logger;

        private readonly AppDbContext dbContext;
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly FolderRepository folderRepository;
        private readonly UserRepository userRepository;
        private readonly IAuthorizationService authService;
        private readonly DocumentRepository documentRepository;
        private readonly TemplateRepository templateRepository;
        private readonly ITimeService timeService;
        private readonly SubscriptionService subscriptionService;
        private readonly RoleAuthorizationService roleAuthorizationService;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly ModelConverter modelConverter;
        /// <summary>
        /// Unwrapped once in the constructor. Its RequireFolderSelectionWhenCreatingDocuments flag
        /// decides whether a missing folder id is rejected or means the subscription root.
        /// </summary>
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly IJobScheduler jobScheduler;
        private readonly WebhookService webhookService;
        private readonly JsonService jsonService;

        public FolderService
        (
            AppDbContext dbContext,
            ExceptionBuilder exception,
            Microsoft.Extensions.Logging.ILogger<FlowActionService> logger,
            BusinessService business,
            FolderRepository folderRepository,
            UserRepository userRepository,
            IAuthorizationService authService,
            DocumentRepository documentRepository,
            TemplateRepository templateRepository,
            ITimeService timeService,
            SubscriptionService subscriptionService,
            RoleAuthorizationService roleAuthorizationService,
            SubscriptionRepository subscriptionRepository,
            ModelConverter modelConverter,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IJobScheduler jobScheduler,
            WebhookService webhookService,
            JsonService jsonService
        )
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.logger = logger;
            this.business = business;
            this.folderRepository = folderRepository;
            this.userRepository = userRepository;
            this.authService = authService;
            this.documentRepository = documentRepository;
            this.templateRepository = templateRepository;
            this.timeService = timeService;
            this.subscriptionService = subscriptionService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.subscriptionRepository = subscriptionRepository;
            this.modelConverter = modelConverter;
            this.jobScheduler = jobScheduler;
            this.webhookService = webhookService;
            this.jsonService = jsonService;
            this.appGeneralConfig = appGeneralConfig.Value;
        }

        /// <summary>
        /// Uses the agent from business.UserAgent() instead of a passed principal, so results
        /// follow the current request's user.
        /// </summary>
        public async Task<PaginatedSearchResponse<FolderInfoModel>> GetFoldersPaginatedByUserAccessAsync(PaginatedSearchParams searchParams)
        {
            var currentUserId = business.UserAgent().Id;
            return await folderRepository.SelectPaginatedByUserAccessAsync(searchParams, currentUserId);
        }

        public async Task<PaginatedSearchResponse<FolderInfoModel>> GetFoldersPaginatedBySubscriptionAsync(PaginatedSearchParams searchParams, ClaimsPrincipal user, Guid? subscriptionId, Guid? parentId, bool filterByParent)
        {
            // Read from the claims. Only the User branch dereferences it, with .Value, so that
            // branch expects an agent id claim to be present.
            var agentId = user.GetAgentId();

            //user's personal subscription
            if (business.CurrentAgent is User)
            {
                Guid id = agentId.Value;
                //in this case we don't need to check if the user has access (as all users should be able to view,create and
                //update their own personal subscription)

                if (!subscriptionId.HasValue)
                {
                    // With no subscription requested, a user lists folders in their own personal
                    // subscription.
                    var subscription = await userRepository.GetUserPersonalSubscriptionAsync(id, true, false);
                    subscriptionId = subscription.Id;
                }

                // The principal is passed down rather than checked here. The existing comment
                // explains why no FolderView check happens in this branch.
                var result = await folderRepository.SelectPaginatedAsync(searchParams, user, subscriptionId.Value, parentId, filterByParent);

                return result;
            }

            //application, take subscriptionId from application key if defined
            Guid? appSubscriptionId = business.CurrentApplication.SubscriptionId ?? subscriptionId;
            // An application key's own subscription wins over the requested one. For example, a
            // key bound to subscription A that asks for B gets A's folders.
            if (appSubscriptionId == null)
                business.EnsureNormalSubscriptionSpecified();

            // Non-user agents need FolderView on the resolved subscription before any folder data
            // is read.
            await authService.RequirePermissionAsync(user, new SubscriptionSpecifier(appSubscriptionId.Value), Permissions.FolderView);

            var result2 = await folderRepository.SelectPaginatedBySubscriptionAsync(searchParams, appSubscriptionId.Value, parentId, filterByParent);

            return result2;
        }

        /// <summary>
        /// The id goes straight to the repository, and no permission check is made in this method.
        /// </summary>
        public async Task<PaginatedSearchResponse<FolderContentItem>> GetUserContentPaginatedBySubscriptionAsync(Guid id, PaginatedSearchParams searchParams)
        {
            return await folderRepository.SelectContentPaginatedAsync(id, searchParams);
        }

        public async Task<Folder> CreateAsync(FolderCreateRequest request, ClaimsPrincipal claims)
        {
            Folder folder;
            // Validates that a folder may be added under the given organization and parent, and
            // returns the subscription the folder will live in.
            var subscription = await subscriptionService.ValidateAddFolderAsync(request.OrganizationId, request.ParentId, claims);

            // Stays null unless the current agent has an access entry on the parent folder with at
            // least one role. Those roles are handed to the repository for the new folder.
            IEnumerable<Roles> parentRoles = null;
            if (request.ParentId != null)
            {
                var parentFolder = await folderRepository.SelectByIdAsync(request.ParentId.Value, true);
                // Only the current agent's entry on the parent counts, matched by AgentId. Other
                // agents' parent roles are not read here.
                var folderAccess = parentFolder.FolderAccesses.FirstOrDefault(fa => fa.AgentId == business.CurrentAgent.Id);
                if (folderAccess != null && folderAccess.FolderRoles.Any())
                    parentRoles = folderAccess.FolderRoles;
            }

            // A user creates the folder as its owner, with the roles their claims grant in the
            // subscription. Any other agent type creates it with no owner and no roles.
            var currentUser = business.CurrentAgent as User;
            if (currentUser != null)
            {
                var rolesFromSubscription = claims.GetRoles<Roles>(subscription.Id);
                folder = await folderRepository.CreateAsync(request.Name, subscription.Id, currentUser.Id, rolesFromSubscription, request.ParentId, true, parentRoles);
            }
            else
            {
                folder = await folderRepository.CreateAsync(request.Name, subscription.Id, null, null, request.ParentId, true, parentRoles);
            }
            // A Hangfire job recalculates user access for the new folder.
            // JobCancellationToken.Null is passed because Hangfire supplies the real token when
            // the job runs.
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
            return folder;
        }

        public async Task UpdateAsync(Folder folder, FolderUpdateRequest request)
        {
            // Access edits run first. Any validation exception they throw stops the method before
            // the rename and the save, so nothing is committed.
            var affectedAgents = await updateFolderAccessesAsync(folder, request);

            folder.Name = request.Name;
            #pragma warning disable CS0618 // Type or member is obsolete; UpdateDate field is still needed for GrpcUpdateDate
            folder.UpdateDate = DateTimeOffset.Now;
            #pragma warning restore CS0618 // Type or member is obsolete
            // A single save commits the rename together with every access entry that was added,
            // removed or changed.
            await dbContext.SaveChangesAsync();
            // Enqueued only after the save, so the job sees the new access entries.
            jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder.Id, JobCancellationToken.Null));
        }

        /// <summary>
        /// Returns: 
        /// 1. List with users (AgendId) that were added, deleted or had roles change. 
        /// </summary>
        private async Task<IEnumerable<Guid>> updateFolderAccessesAsync(Folder folder, FolderUpdateRequest request)
        {
            // When this returns null, the checks below that stop the owner from changing their own
            // access are skipped.
            var currentUser = await userRepository.GetOwnerOfPersonalSubscriptionAsync(folder.SubscriptionId);
            List<Guid> userIdsToUpdateDocumentAccess = new List<Guid>();

            // Ids of existing entries that the request no longer lists. For example, existing
            // {1,2,3} against request ids {2, null} leaves {1,3} as deleted. Null ids in the
            // request mark new entries and are ignored here.
            var deletedIds = folder.FolderAccesses.Select(fa => fa.Id).Except(request.FolderAccesses.Where(fa => fa.Id != null).Select(fa => fa.Id.Value));

            // Every entry marked for removal is checked before any is removed. A single violation
            // throws and leaves the collection unchanged.
            foreach (var folderAccess in folder.FolderAccesses.Where(fa => deletedIds.Contains(fa.Id)))
            {
                //Currently the user can't remove himself from the folder access and can't add himself.
                //In the future it could be allowed, nut we would need to handle scenarios where the users remove himself 
                //from the last shared folder of the organization (also remove access to documents that would no longer be shared in that organization).
                if (currentUser != null && folderAccess.AgentId == currentUser.Id)
                    throw exception.Api(ErrorCodes.FolderAccess_UpdateAgentDenied);

                // Entries that carry subscription roles come from the subscription, so they cannot
                // be removed at folder level.
                if (folderAccess.SubscriptionRoles.Any())
                    throw exception.Api(ErrorCodes.FolderAccess_RemoveAccessInheritedFromSubscription);

                userIdsToUpdateDocumentAccess.Add(folderAccess.AgentId);
            }            
            folder.FolderAccesses.RemoveAll(fa => deletedIds.Contains(fa.Id));


            // Only entries whose ids appear in the request remain at this point, so the First
            // lookup below always finds a match.
            foreach (var folderAccess in folder.FolderAccesses)
            {
                var folderAccessModel = request.FolderAccesses.First(fa => fa.Id == folderAccess.Id);

                // Role set differences. For example, existing {A,B} with requested {B,C} gives
                // deleted {A} and added {C}. The entry is rewritten only if either set is
                // non-empty.
                var deletedRoles = folderAccess.FolderRoles.Except(folderAccessModel.FolderRoles);
                var addedRoles = folderAccessModel.FolderRoles.Except(folderAccess.FolderRoles);
                if (deletedRoles.Any() || addedRoles.Any())
                {
                    // The subscription owner cannot take CanManageFolderAccesses away from
                    // themselves. Other role changes to their own entry are allowed.
                    if (currentUser != null && folderAccess.AgentId == currentUser.Id && deletedRoles.Contains(Roles.CanManageFolderAccesses))
                        throw exception.Api(ErrorCodes.FolderAccess_UpdateAgentDenied);

                    // Final roles come from the repository, which combines the requested roles,
                    // the inherited subscription roles and the agent type. They are not copied
                    // straight from the request.
                    folderAccess.FolderRoles = folderRepository.GetFolderRoles(folderAccessModel.FolderRoles, folderAccess.SubscriptionRoles, folderAccess.Agent.Type);
                    #pragma warning disable CS0618 // Type or member is obsolete; UpdateDate field is still needed for GrpcUpdateDate
                    folderAccess.UpdateDate = DateTimeOffset.Now;
                    #pragma warning restore CS0618 // Type or member is obsolete
                }
            }

            // Request items with a null Id become new entries, and their requested roles are
            // stored as given.
            var newFolderAccesses = request.FolderAccesses.Where(fa => fa.Id == null).ToList().ConvertAll(fa => new FolderAccess()
            {
                FolderRoles = fa.FolderRoles,
                AgentId = fa.AgentId,
                #pragma warning disable CS0618 // Type or member is obsolete; CreationDate field is needed for GrpcCreationDate
                CreationDate = DateTimeOffset.Now,
                #pragma warning restore CS0618 // Type or member is obsolete; CreationDate field is needed for GrpcCreationDate
                #pragma warning disable CS0618 // Type or member is obsolete; UpdateDate field is needed for GrpcUpdateDate
                UpdateDate = DateTimeOffset.Now
                #pragma warning restore CS0618 // Type or member is obsolete; UpdateDate field is needed for GrpcUpdateDate
            });
            
            folder.FolderAccesses.AddRange(newFolderAccesses);
            // Agents on new entries count as affected, like agents whose entries were removed.
            userIdsToUpdateDocumentAccess.AddRange(newFolderAccesses.Select(fa => fa.AgentId));

            // Runs after the merge, so it catches a new entry for an agent who already has one,
            // and duplicates within the request. For example, agent X on an existing entry and
            // again with a null Id forms a group of two and throws.
            var duplicated = folder.FolderAccesses.Select(fa => fa.AgentId).GroupBy(id => id, id => id, (key, g) => new { key = key, group = g }).Where(group => group.group.Count() > 1).FirstOrDefault();
            // The key is a Guid and never null, so this is true whenever any duplicate group
            // exists.
            if (duplicated?.key != null)
            {
                throw exception.Api(ErrorCodes.FolderAccess_AgentMustBeUnique);
            }

            // Distinct removes repeats, so each agent is listed once.
            return userIdsToUpdateDocumentAccess.Distinct();
        }

        public async Task MoveAsync(Folder folder, FolderUpdateLocationRequest request, ClaimsPrincipal claims)
        {
            // Validates the destination organization and parent, and returns the destination
            // subscription.
            var destSubscription = await subscriptionService.ValidateAddFolderAsync(request.OrganizationId, request.ParentId, claims);
            // GetValueOrDefault turns a null parent into Guid.Empty, so a move to the root never
            // matches this check.
            if (folder.Id == request.ParentId.GetValueOrDefault())
                throw exception.Api(ErrorCodes.PaginatedFolderCannotMoveToItself);

            // Loaded once. It is used both for the cycle check and for the rule on moving between
            // subscriptions.
            var subFolders = await folderRepository.GetSubFoldersAsync(folder.Id);

            if (request.ParentId != null)
            {
                // Resolves the destination parent. This also throws if the parent is outside
                // destSubscription or if the caller lacks AddDocument on it.
                var destFolder = await GetOrCreateFolderToAddDocAsync(destSubscription, request.ParentId, claims);
                // Placing a folder under one of the folders returned by GetSubFoldersAsync would
                // make it its own ancestor.
                if (subFolders.Contains(destFolder))
                    throw exception.Api(ErrorCodes.PaginatedFolderCannotMoveToSubFolder);
            }

            bool moveBetweenSubscriptions = (folder.SubscriptionId != destSubscription.Id);

            // A folder can move to another subscription only when it has no subfolders.
            if (moveBetweenSubscriptions && subFolders.Count > 0)
            {
                throw exception.Api(ErrorCodes.PaginatedFolderHasSubFoldersCannotMoveBetweenOrganizations);
            }

            // Built before ParentFolderId and SubscriptionId are overwritten, so the message
            // records the old location.
            var logMessage =
                !moveBetweenSubscriptions ?
                $"Folder moved from parent folder {folder.ParentFolderId} to {request.ParentId}" :
                $"Folder moved from {folder.SubscriptionId} parent folder {folder.ParentFolderId} to {request.OrganizationId} parent folder: {request.ParentId}";

            business.AddEvent(EventTypes.FolderLocationChanged, folder, logMessage);

            folder.ParentFolderId = request.ParentId;
            folder.SubscriptionId = destSubscription.Id;
            folder.UpdateDate = DateTimeOffset.Now;
            await dbContext.SaveChangesAsync();
            // Only cross-subscription moves enqueue the heavier job, which updates folder accesses
            // and documents.
            if(moveBetweenSubscriptions)
                jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccessesAndDocuments(folder.Id, JobCancellationToken.Null));
        }

        public async Task DeleteAsync(Folder folder, FolderDeleteRequest request, ClaimsPrincipal claims)
        {
            // Subfolders, documents and templates are all loaded before the switch, since both
            // delete modes need them.
            bool folderHasSubFolders = await folderRepository.HasSubFoldersAsync(folder.Id);
            var folderDocs = await documentRepository.SelectSimpleByFolderIdAsync(folder.Id);
            var folderTemplates = await templateRepository.SelectSimpleByFolderIdAsync(folder.Id, true);

            // Captured before the folder is removed. The deleted-document webhook after the save
            // needs it.
            var subscription = folder.Subscription;

            switch (request.DeleteAction)
            {
                case DeleteAction.NoAction:
                    // Without a destination, a folder with subfolders cannot be deleted.
                    if (folderHasSubFolders)
                        throw exception.Api(ErrorCodes.PaginatedFolderHasSubFoldersCannotDelete);

                    business.AddEvent(EventTypes.FolderDeleted, folder, $"Folder deleted with it's documents");
                    // Documents are soft-deleted, and their DocumentUsers are replaced with an
                    // empty list so no user keeps access through them.
                    foreach (var document in folderDocs)
                    {
                        document.UpdateDate = DateTimeOffset.Now;
                        document.IsDeleted = true;
                        document.DocumentUsers = new List<DocumentUser>();
                    }

                    // Templates survive the deletion and are detached from the folder instead.
                    foreach (var template in folderTemplates)
                    {
                        template.UpdateDate = timeService.GetDateNow();
                        template.FolderId = null;
                    }

                    break;

                case DeleteAction.MoveDocuments:
                    // Uses the Guid overload, so the "shared with me" organization id is also
                    // accepted. A null destFolder means the subscription root.
                    var result = await GetOrCreateFolderToAddDocAsync(request.DestinationOrganizationId, request.DestinationFolderId, claims);
                    var destSubscription = result.Item1;
                    var destFolder = result.Item2;

                    bool moveBetweenSubscriptions = (folder.SubscriptionId != destSubscription.Id);

                    // Same rule as in MoveAsync: subfolders cannot follow their parent into
                    // another subscription.
                    if (moveBetweenSubscriptions && folderHasSubFolders)
                    {
                        throw exception.Api(ErrorCodes.PaginatedFolderHasSubFoldersCannotMoveBetweenOrganizations);
                    }

                    var destination = moveBetweenSubscriptions ?
                        $"organization {request.DestinationOrganizationId} folder {request.DestinationFolderId}" :
                        $"folder {request.DestinationFolderId}";
                    business.AddEvent(EventTypes.FolderDeleted, folder, $"Folder deleted, the documents were moved to {destination}");

                    foreach (var document in folderDocs)
                    {
                        document.UpdateDate = DateTimeOffset.Now;
                        // A null destination folder places the document at the root of the
                        // destination subscription.
                        document.FolderId = destFolder?.Id;
                        document.SubscriptionId = destSubscription.Id;
                    }

                    foreach (var template in folderTemplates)
                    {
                        template.UpdateDate = timeService.GetDateNow();
                        // Deleted templates are only detached. Only live templates move to the
                        // destination.
                        if (!template.IsDeleted)
                        {
                            template.FolderId = destFolder?.Id;
                            template.SubscriptionId = destSubscription.Id;
                        }
                        else
                            template.FolderId = null;
                    }

                    // Only direct children are re-parented, to the destination folder or to the
                    // root. The check above guarantees they stay in the same subscription.
                    if (folderHasSubFolders)
                    {
                        var subFolders = await folderRepository.SelectByParentIdAsync(folder.Id);
                        foreach (var subFolder in subFolders)
                        {
                            subFolder.UpdateDate = DateTimeOffset.Now;
                            subFolder.ParentFolderId = destFolder?.Id;
                        }
                    }

                    break;
                default:
                    // Any other action throws before the folder is removed, so nothing is saved.
                    throw new NotSupportedException("Invalid documents action");
            }

            // Removal and all the document, template and subfolder changes above are committed in
            // one save.
            dbContext.Folders.Remove(folder);

            await dbContext.SaveChangesAsync();

            // run job to update documents access after delete folder
            switch (request.DeleteAction)
            {
                case DeleteAction.MoveDocuments:
                    // The document ids are stored through jsonService, and only the storage id is
                    // passed to the job.
                    var argsStorageId = await jsonService.SaveMultipleDocumentsJobArgumentsAsync(folderDocs.ConvertAll(d => d.Id));
                    jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateDocumentUsersBatch(argsStorageId, JobCancellationToken.Null));
                    break;
                case DeleteAction.NoAction:
                    // Only the first 100 document ids reach the webhook. For example, deleting a
                    // folder with 250 documents reports 100 ids.
                    var docIds = folderDocs.Take(100).Select(d => d.Id).ToList();
                    await webhookService.ProcessDeletedDocumentWebhookAsync(docIds, DocumentsDeletedAction.DeletedByFolder, subscription);
                    break;
            }
            return;
        }

        public async Task<(Subscription, Folder)> GetOrCreateFolderToAddDocAsync(Guid? subscriptionId, Guid? folderId, ClaimsPrincipal claims, string newFolderName = null)
        {
            Folder result;
            // The "shared with me" constant is not a real subscription. ValidateAddDocumentAsync
            // is skipped, and the subscription is taken from the chosen folder instead.
            bool isSharedWithMe = subscriptionId == Constants.SharedWithMeOrganizationId;
            Subscription subscription = isSharedWithMe ? null : await subscriptionService.ValidateAddDocumentAsync(subscriptionId, claims);
            Folder folder = await GetOrCreateFolderToAddDocAsync(subscription, folderId, claims, newFolderName, isSharedWithMe);
            result = folder;

            // The inner overload throws for "shared with me" without a folder id, so when this
            // path goes on, the folder is non-null and supplies the subscription.
            if (isSharedWithMe && folder != null)
                subscription = folder.Subscription;

            return (subscription, result);
        }

        /// <summary>
        /// Returns null for the root, creates a folder when only a name is given, or loads an
        /// existing folder after checking its subscription and the AddDocument permission. Without
        /// a name or folder id it returns null only when neither "shared with me" nor the config
        /// flag forces a folder selection.
        /// </summary>
        public async Task<Folder> GetOrCreateFolderToAddDocAsync(Subscription folderSubscription, Guid? folderId, ClaimsPrincipal claims, string newFolderName = null, bool isSharedWithMe = false)
        {
            // No folder specified
            if (folderId == null)
            {
                // No new folder name specified
                if (string.IsNullOrEmpty(newFolderName))
                {
                    if (isSharedWithMe || appGeneralConfig.RequireFolderSelectionWhenCreatingDocuments)
                    {
                        throw exception.Api(ErrorCodes.Folder_IdIsRequired);
                    }

                    // Null tells callers to use the subscription root.
                    return null;
                }

                //Shared org doesn't allow folder creation, user will have to create the folder in the user's personal org first.
                if (isSharedWithMe)
                {
                    throw exception.Api(ErrorCodes.PaginatedFolder_CannotCreateFolderOnSharedWithMe);
                }

                //Check if the user can create the folder
                await subscriptionService.ValidateAddFolderAsync(folderSubscription, null, claims);

                // New folder (when new folder name is specified)
                var currentUser = business.CurrentAgent as User;
                // As in CreateAsync, a user becomes the owner with their roles from the claims.
                // Other agents create an ownerless folder with no parent.
                if (currentUser != null)
                {
                    var rolesFromSubscription = claims.GetRoles<Roles>(folderSubscription.Id);
                    return await folderRepository.CreateAsync(newFolderName, folderSubscription.Id, currentUser.Id, rolesFromSubscription, null, false, null);
                }
                else
                {
                    return await folderRepository.CreateAsync(newFolderName, folderSubscription.Id, null, null, null, false, null);
                }
            }

            // Existent folder (when folder id is specified)
            var result = await folderRepository.SelectByIdAsync(folderId.Value, false);

            // Folder is not in the same subscription
            if (!isSharedWithMe && result.SubscriptionId != folderSubscription.Id)
                throw exception.Api(ErrorCodes.PaginatedFolderResult_FolderNotFoundInSubscription);


            // User doesn't have permission on folder
            if (false == roleAuthorizationService.HasPermission(claims, Permissions.AddDocument, result))
            {
                // The AddDocument permission is checked on the folder itself, so access to the
                // subscription alone is not enough.
                throw exception.Api(ErrorCodes.AccessDeniedAddDocumentNoFolderPermission);
            }

            return result;
        }
    }
}
