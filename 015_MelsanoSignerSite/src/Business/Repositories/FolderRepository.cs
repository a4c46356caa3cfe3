/*
 * Reads and writes folder rows through the EF Core context, with each lookup eager-loading the
 * graph its caller needs and throwing an API error carrying the id when a required folder is
 * missing. The listing methods narrow by subscription, parent or caller access, order and search,
 * then return a page with a total. Some totals come from an exact CountAsync; others come from
 * TresholdCountAsync, given a threshold of 100, the limit, the offset and the fetched count. The
 * access-update loaders run two queries in order: the first returns tracked folders, and the
 * second loads their accesses and agents onto those same instances. CreateAsync and GetFolderRoles
 * together set up a folder and its first access entry.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class FolderRepository
{
    private readonly ModelConverter mc;
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly RoleAuthorizationService roleAuthorizationService;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;

    public FolderRepository(
        ModelConverter mc,
        AppDbContext dbContext,
        ExceptionBuilder exception,
        RoleAuthorizationService roleAuthorizationService,
        IOptions<AppGeneralConfig> appGeneralConfig)
    {
        this.mc = mc;
        this.dbContext = dbContext;
        this.exception = exception;
        this.roleAuthorizationService = roleAuthorizationService;
        this.appGeneralConfig = appGeneralConfig;
    }

    /// <summary>
    /// Base query shared by SelectByIdAsync and SelectFolderByIdWithDocumentsAsync, so both return
    /// folders with their accesses and subscription loaded.
    /// </summary>
    IQueryable<Folder> selectFolders()
    {
        return dbContext.Folders
            .Include(f => f.FolderAccesses)
            .Include(f => f.Subscription);
    }

    /// <summary>
    /// isParent only picks the error code: a missing parent id reports ParentFolderNotFound instead
    /// of FolderNotFoundById.
    /// </summary>
    public async Task<Folder> SelectByIdAsync(Guid id, bool isParent = false)
    {
        return await selectFolders()
            .FirstOrDefaultAsync(f => f.Id.Equals(id)) 
                ?? throw exception.Api(!isParent ? ErrorCodes.FolderNotFoundById : ErrorCodes.ParentFolderNotFound, new { Id = id });
    }

    /// <summary>
    /// The folder by id, or null; audit entries resolve folders this way (folders carry no
    /// deletion mark in this model, so every stored folder is found).
    /// </summary>
    public Task<Folder> SelectByIdOrDeletedAsync(Guid id)
        => dbContext.Folders.IgnoreQueryFilters().FirstOrDefaultAsync(f => f.Id == id);

    /// <summary>
    /// Direct children only, one level deep, with no navigations loaded; an id with no children
    /// gives an empty list.
    /// </summary>
    public async Task<List<Folder>> SelectByParentIdAsync(Guid id)
    {
        return await dbContext.Folders
            .Where(f => f.ParentFolderId == id)
            .ToListAsync();
    }

    public async Task<bool> HasSubFoldersAsync(Guid id)
    {
        return await dbContext.Folders.AnyAsync(f => f.ParentFolderId == id);
    }

    public async Task<FolderRecentResponse> SelectRecentByUserAsync(Guid userId, int n = 10)
    {
        // Caps the page size, so a request for 250 reads 100.
        n = Math.Min(n, 100);
        var foldersQuery = dbContext.Folders
            .Include(f => f.Subscription)
            .Where(f => f.FolderAccesses.Any(fa => fa.AgentId == userId && fa.FolderId == f.Id))
            .OrderByDescending(f => f.UpdateDateUtc);

        var folders = await foldersQuery.Take(n).ToListAsync();
        var foldersIds = folders.ConvertAll(f => f.Id);

        // The total comes from the same filtered, ordered query, with offset 0 because this list
        // always starts at the top.
        var total = await foldersQuery.TresholdCountAsync(100, n, 0, folders.Count);

        // One grouped query counts documents for the fetched folders only; a folder with no
        // documents forms no group and so has no key in the dictionary passed to mc.ToModel.
        var documentsByFolder = await dbContext.Documents
            .Where(d => d.FolderId.HasValue && foldersIds.Contains(d.FolderId.Value))
            .GroupBy(d => new { d.FolderId })
            .Select(x => new { x.Key, Count = x.Count() })
            .ToListAsync();

        var documentsByFolderDictionary = new Dictionary<Guid, int>();
        foreach (var d in documentsByFolder)
            documentsByFolderDictionary[d.Key.FolderId.Value] = d.Count;

        return new FolderRecentResponse()
        {
            Total = total,
            Folders = folders.ConvertAll(f => mc.ToModel(f, documentsByFolderDictionary))
        };
    }

    /// <summary>
    /// The cast inside ThenInclude loads Subscription only for agents that are Application; other
    /// agent types skip that step.
    /// </summary>
    public async Task<Folder> SelectDetailsByIdAsync(Guid id)
    {
        return await dbContext.Folders
            .Include(f => f.Subscription)
            .Include(f => f.FolderAccesses)
                .ThenInclude(fa => fa.Agent)
                    .ThenInclude(a => (a as Application).Subscription)
            .FirstOrDefaultAsync(f => f.Id == id)
                ?? throw exception.Api(ErrorCodes.FolderNotFoundById, new { Id = id });
    }

    public async Task<Folder> SelectFolderByIdWithDocumentsAsync(Guid id)
    {
        // Each path restarts at Documents so that every FlowAction subtype (Approver, Signer,
        // SignRule) gets its own cast include; a cast only loads for rows of that derived type.
        return await selectFolders()
            .Where(f => f.Id == id)
            .Include(f => f.Documents)
                .ThenInclude(d => d.FlowActions)
                    .ThenInclude(fa => (fa as Approver).User)
            .Include(f => f.Documents)
                .ThenInclude(d => d.FlowActions)
                    .ThenInclude(fa => (fa as Entities.Signer).User)
            .Include(f => f.Documents)
                .ThenInclude(d => d.FlowActions)
                    .ThenInclude(fa => (fa as SignRule).SignRuleUsers)
                        .ThenInclude(sru => sru.User)
            .Include(f => f.Documents)
                .ThenInclude(d => d.Observers)
                    .ThenInclude(o => o.User)
            .Include(f => f.Documents)
                .ThenInclude(d => d.DocumentUsers)
            .FirstOrDefaultAsync()
                ?? throw exception.Api(ErrorCodes.FolderNotFoundById, new { Id = id });
    }

    public async Task<Folder> SelectByIdToUpdateAccessAsync(Guid id)
    {
        var query = dbContext.Folders
            .Where(f => f.Id == id);
        var folder = await query.FirstOrDefaultAsync()
            ?? throw exception.Api(ErrorCodes.FolderNotFoundById, new { Id = id });

        // Reruns the same filter with includes; the context's identity resolution attaches
        // FolderAccesses and their agents to the folder already returned, which relies on the
        // context tracking queries.
        await query
            .Include(f => f.FolderAccesses)
            .ThenInclude(fa => fa.Agent)
            .LoadAsync();
        return folder;
    }

    /// <summary>
    /// As SelectByIdToUpdateAccessAsync, for a folder that may be gone: the subscription's folder, or null.
    /// </summary>
    public async Task<Folder?> SelectToUpdateAccessIfExistsAsync(Guid id, Guid subscriptionId)
    {
        // Adding SubscriptionId means a folder of another subscription reads as absent (null), and
        // the access load is skipped then.
        var query = dbContext.Folders
            .Where(f => f.Id == id && f.SubscriptionId == subscriptionId);
        var folder = await query.FirstOrDefaultAsync();
        if (folder != null)
        {
            await query
                .Include(f => f.FolderAccesses)
                .ThenInclude(fa => fa.Agent)
                .LoadAsync();
        }
        return folder;
    }

    public async Task<List<Folder>> SelectBySubscriptionToUpdateAccessAsync(
        Guid subscriptionId,
        int offset,
        int max,
        bool includeFolderAccess = true)
    {
        // Ordering by Id gives Skip/Take a stable page, so the second query run by LoadAsync hits
        // the same rows the first one returned.
        var query = dbContext.Folders
            .Where(f => f.SubscriptionId == subscriptionId)
            .OrderBy(f => f.Id)
            .Skip(offset)
            .Take(max);
        var folders = await query
            .ToListAsync();
        if (includeFolderAccess)
        {
            await query
                .Include(f => f.FolderAccesses)
                .ThenInclude(fa => fa.Agent)
                .LoadAsync();
        }
        return folders;
    }

    public async Task<PaginatedSearchResponse<FolderInfoModel>> SelectPaginatedAsync(
        PaginatedSearchParams searchParams,
        ClaimsPrincipal user,
        Guid subscriptionId,
        Guid? parentId,
        bool filterByParent)
    {
        // A caller without an agent id claim is treated as Guid.Empty, which then matches no
        // folder access.
        var currentAgentId = user.GetAgentId() ?? Guid.Empty;
        var personalSubscriptionId = await dbContext.Subscriptions
            .Where(s => s.OwnerId == currentAgentId)
            .Select(s => s.Id)
            .FirstOrDefaultAsync();
        // Works out once whether the caller holds the RootFolder role (its own personal
        // subscription counts as holding it); that result decides below whether the listing is
        // limited to folders the caller can reach.
        bool showRoot = subscriptionId == personalSubscriptionId || user.GetRoles<Roles>(subscriptionId).Contains(Roles.RootFolder);

        var rootFolderId = appGeneralConfig.Value.RootFolderId;
        // Top-level folders (no parent) always pass this filter; folders directly under the
        // configured root folder pass only when showRoot holds.
        var query = dbContext.Folders
            .Where(f => f.SubscriptionId == subscriptionId)
            .Where(f => !f.ParentFolderId.HasValue || f.ParentFolderId.Value != rootFolderId
                        || showRoot);

        // Folders have no trash in this model (no trashed flag), so no trash filter applies.

        if(parentId == null && !showRoot)
        {          
                // With no parent given and no RootFolder role, the list keeps folders the caller
                // reaches through a folder access or a subscription access, and it also drops
                // top-level folders and root children; filterByParent is not used in this branch.
                query = query.Where(f => (f.FolderAccesses.Any(fa => fa.AgentId == currentAgentId) || dbContext.SubscriptionAccess.Any(sa => sa.SubscriptionId == f.SubscriptionId && sa.AgentId == currentAgentId)) && f.ParentFolderId.HasValue && f.ParentFolderId.Value != rootFolderId);
        }
        else
        {
            if (filterByParent)
            {
                // A null parentId here matches top-level folders, because EF Core turns the
                // comparison with a null value into IS NULL.
                query = query.Where(f => f.ParentFolderId == parentId);
            }
        }


        query = query.OrderBy(f => f.Name)
            .WithSearchTerm(searchParams.Q);

        // The exact count of the whole filtered set, taken before paging; Limit is not capped in
        // this method.
        var count = await query.CountAsync();
        var items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();


        return new PaginatedSearchResponse<FolderInfoModel>(items.Select(i => mc.ToModel(i)), count);
    }

    public async Task<PaginatedSearchResponse<FolderInfoModel>> SelectPaginatedByUserAccessAsync(
        PaginatedSearchParams searchParams,
        Guid userId)
    {
        // Caps the limit on the caller's own searchParams object, so the caller also sees the
        // capped value.
        searchParams.Limit = Math.Min(searchParams.Limit, 100);
        var query = dbContext.Folders
            .Include(f => f.Subscription)
            .Where(f => f.FolderAccesses.Any(fa => fa.AgentId == userId && fa.FolderId == f.Id))
            .OrderBy(f => f.Name)
            .WithSearchTerm(searchParams.Q);

        var items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        // Runs after the page fetch because the fetched count is one of its inputs.
        var total = await query.TresholdCountAsync(100, searchParams.Limit, searchParams.Offset, items.Count);

        IEnumerable<FolderInfoModel> response = 
            items.Select(i => mc.ToModel(i));
        return new PaginatedSearchResponse<FolderInfoModel>(response, total);
    }

    public async Task<PaginatedSearchResponse<FolderInfoModel>> SelectPaginatedBySubscriptionAsync(
        PaginatedSearchParams searchParams,
        Guid subscriptionId,
        Guid? parentId,
        bool filterByParent)
    {
        // Unlike SelectPaginatedAsync, there is no access check and no hiding of root children.
        var query = dbContext.Folders
            .Where(f => f.SubscriptionId == subscriptionId);
        if (filterByParent)
        {
            query = query.Where(f => f.ParentFolderId == parentId);
        }
        query = query.OrderBy(f => f.Name).WithSearchTerm(searchParams.Q);

        var count = await query.CountAsync();
        var items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var response = items.Select(i => mc.ToModel(i));
        return new PaginatedSearchResponse<FolderInfoModel>(response, count);
    }

    public async Task<PaginatedSearchResponse<FolderContentItem>> SelectContentPaginatedAsync(
        Guid id,
        PaginatedSearchParams searchParams)
    {
        // The folder's existence is not checked, so an unknown id yields an empty page with count
        // 0.
        var query = dbContext.Documents
            .Where(d => d.FolderId == id)
            .OrderByDescending(d => d.UpdateDateUtc)
            .WithSearchTerm(searchParams.Q);
        var count = await query.CountAsync();
        var items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        IEnumerable<FolderContentItem> response = items.Select(i => mc.ToContentItem(i));
        return new PaginatedSearchResponse<FolderContentItem>(response, count);
    }

    public async Task<Folder> CreateAsync(
        string name,
        Guid subscriptionId,
        Guid? userId = null,
        IEnumerable<Roles> userSubscriptionRoles = null,
        Guid? parentId = null,
        bool saveChanges = true,
        IEnumerable<Roles> folderRoles = null)
    {
        // DateTimeOffset.Now is read separately for each field, so creation and update stamps can
        // differ by a few ticks.
        var folder = new Folder() { Name = name, SubscriptionId = subscriptionId, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now, ParentFolderId = parentId };

        // An access entry is created only for a given user; folder roles default to an empty list,
        // while subscription roles can stay null.
        if (userId.HasValue)
        {    
            folder.FolderAccesses = new List<FolderAccess>() {
                new FolderAccess() {
                    FolderRoles = folderRoles ?? new List<Roles>(),
                    SubscriptionRoles = userSubscriptionRoles,
                    CreationDate = DateTimeOffset.Now,
                    UpdateDate = DateTimeOffset.Now,
                    AgentId = userId.Value }
            };
        }
        dbContext.Folders.Add(folder);

        // Passing false lets the caller save this folder together with other pending changes in
        // one SaveChangesAsync.
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }

        return folder;
    }

    public async Task<List<Folder>> GetSubFoldersAsync(Guid idFolder)
    {
        // The id goes to the SelectSubFolders procedure as a SQL parameter, not as text spliced
        // into the command.
        var paramFolder = new Microsoft.Data.SqlClient.SqlParameter("@IDFolder", idFolder);
        var result = await dbContext.Folders
        .FromSqlRaw("exec SelectSubFolders @IDFolder", paramFolder)
        .ToListAsync();

        return result;
    }

    /// <summary>
    /// Application agents always get AppBoss, whatever the inputs. Other agents keep their folder
    /// roles only when those roles grant at least one permission their subscription roles lack. For
    /// example, folder roles whose permissions are all covered by the subscription roles give an
    /// empty list.
    /// </summary>
    public IEnumerable<Roles> GetFolderRoles(IEnumerable<Roles> folderRoles, IEnumerable<Roles> subscriptionRoles, AgentTypes agentType)
    {
        var subPermission = roleAuthorizationService.GetPermissionsFromRoles(subscriptionRoles);
        if(agentType == AgentTypes.Application)
        {
            return new List<Roles>() { Roles.AppBoss };
        }

        if(roleAuthorizationService.GetPermissionsFromRoles(folderRoles).Any(fp => !subPermission.Contains(fp)))
        {
            return folderRoles;
        }
        
        return new List<Roles>() { };
    }
}
