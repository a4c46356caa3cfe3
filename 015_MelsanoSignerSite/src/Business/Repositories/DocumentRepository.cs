/*
 * Reads documents from the EF Core context and, for a few operations, counts, sums and
 * bulk-updates them. Most single and list reads run the main query first and then call
 * loadDocumentPropertiesAsync or loadDocumentUsersAndFolderAccessesAsync with that same query.
 * Each LoadAsync there runs its own query, and the context's tracking attaches the results to the
 * documents already returned, so one large join is split into several smaller queries. Lookups by
 * id or key throw the API errors from ExceptionBuilder when a document is missing or deleted. The
 * paginated lists count, search, sort and slice a query, then map each row to a list model, adding
 * its tags.
 */
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore.Query;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Business.Util;
using System.Security.Claims;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Business.Repositories;

/// <summary>
/// Reads and writes Document entities for the site; one instance works with one AppDbContext, so
/// every entity it returns is tracked by that context.
/// </summary>
public class DocumentRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly Services.ModelConverter mc;
    private readonly Services.RoleAuthorizationService roleAuthorizationService;
    private readonly DocumentTagRepository documentTagRepository;
    /// <summary>
    /// Kept as IOptions, unlike the other two settings, whose Value the constructor takes once.
    /// </summary>
    private readonly IOptions<TotalsConfig> totalsConfig;
    private readonly Services.ThrottlingService throttlingService;
    private readonly IdentifierScopeConfig identifierScopeConfig;
    private readonly AppGeneralConfig appGeneralConfig;
    /// <summary>
    /// Largest number of rows that one ExecuteUpdate statement in BatchUpdateAsync touches.
    /// </summary>
    private const int BulkUpdateBatchSize = 5000;
   
    public DocumentRepository(AppDbContext dbContext,
    ExceptionBuilder exception,
    Services.ModelConverter mc,
    Services.RoleAuthorizationService roleAuthorizationService,
    DocumentTagRepository documentTagRepository,
    IOptions<AppGeneralConfig> appGeneralConfig,
    IOptions<TotalsConfig> totalsConfig,
    Services.ThrottlingService throttlingService,
    IOptions<IdentifierScopeConfig> identifierScopeConfig)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.mc = mc;
        this.roleAuthorizationService = roleAuthorizationService;
        this.documentTagRepository = documentTagRepository;
        this.totalsConfig = totalsConfig;
        this.throttlingService = throttlingService;
        this.identifierScopeConfig = identifierScopeConfig.Value;
        this.appGeneralConfig = appGeneralConfig.Value;
    }

    /// <summary>
    /// The navigations most document reads need: SignedDocument, CreatedBy and Subscription always;
    /// StatusUpdatedBy and SecurityContext only when asked for. Flow actions, observers and the
    /// rest come later from loadDocumentPropertiesAsync.
    /// </summary>
    private IQueryable<Document> addIncludes(IQueryable<Document> query, bool includeStatusUpdatedBy = false, bool includeSecurityContext = false)
    {
        IQueryable<Document> fullQuery = query
            .Include(d => d.SignedDocument)
            .Include(d => d.CreatedBy)
            .Include(d => d.Subscription);
            
        if(includeStatusUpdatedBy)
            fullQuery = fullQuery.Include(d => d.StatusUpdatedBy);
        
        if(includeSecurityContext)
            fullQuery = fullQuery.Include(d => d.SecurityContext);
        
        return fullQuery;
    }

    /// <summary>
    /// A light base query with only CreatedBy and Subscription. Unlike addIncludes, it starts from
    /// dbContext.Documents, so the global query filters apply unless the caller adds
    /// IgnoreQueryFilters.
    /// </summary>
    private IQueryable<Document> selectDocumentsSimple()
    {
        return dbContext.Documents
            .Include(d => d.CreatedBy)
            .Include(d => d.Subscription);
    }

    /// <summary>
    /// Finds the document even when it is deleted, because IgnoreQueryFilters is used. It then
    /// decides from IsDeleted and includeDeleted whether to return it or throw DOCUMENT_DELETED. A
    /// missing id throws DOCUMENT_NOT_FOUND with the id attached.
    /// </summary>
    public async Task<Document> SelectByIdAsync(
        Guid id, 
        bool includeDeleted = false,
        bool includeSecurityContext = false)
    {
        var query = dbContext.Documents
            .IgnoreQueryFilters()
            .Where(d => d.Id == id);

        Document? doc = await addIncludes(query, true, includeSecurityContext)
            .FirstOrDefaultAsync();

        if (doc == null) 
            throw exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND, new { DocumentId = id });

        // Uses the unincluded query, so these loads only fill the navigations of the tracked doc
        // fetched above. They run before the deleted check, so they happen even when the call then
        // throws.
        await loadDocumentPropertiesAsync(query);
        
        if (doc.IsDeleted && !includeDeleted)
            throw this.exception.Api(ErrorCodes.DOCUMENT_DELETED);
            
        return doc;
    }

    /// <summary>
    /// Ids that match nothing are left out, so the list can be shorter than ids or empty, with no
    /// error. Deleted documents are included because of IgnoreQueryFilters, and the result is in no
    /// set order.
    /// </summary>
    public async Task<List<Document>> SelectByIdsAsync(
        List<Guid> ids, 
        bool includeSecurityContext = false,
        CancellationToken ct = default)
    {
        var query = dbContext.Documents
            .IgnoreQueryFilters()
            .Where(d => ids.Contains(d.Id));

        var docs = await addIncludes(query, false, includeSecurityContext).ToListAsync(ct);

        await loadDocumentPropertiesAsync(query, ct);

        return docs;
    }

    /// <summary>
    /// A batch round's documents: those of the given ids (the batch's next ones still to process), as SelectByIdsAsync
    /// loads them.
    /// </summary>
    public Task<List<Document>> GetUnsignedDocumentsAsync(List<Guid> ids, CancellationToken ct = default)
        => SelectByIdsAsync(ids, ct: ct);

    /// <summary>
    /// The global filters are bypassed only when EnableDeletedDocumentValidation is on, so with it
    /// off a filtered-out document throws DOCUMENT_NOT_FOUND.
    /// </summary>
    public async Task<Document> SelectFileByIdAsync(
        Guid id, 
        bool includeSignedFile = false,
        bool includeFlow = false)
    {
        var query = dbContext.Documents
            .Where(d => d.Id == id);

        if(appGeneralConfig.EnableDeletedDocumentValidation)
            query = query.IgnoreQueryFilters();

        var queryWithIncludes = query;

        // The signed file and its SecurityContext are loaded together, since both are requested
        // only through includeSignedFile.
        if (includeSignedFile)
            queryWithIncludes = queryWithIncludes
                .Include(d => d.SignedDocument)
                .Include(d => d.SecurityContext);

        if(includeFlow)
        {
            // Each cast ThenInclude loads the user navigation of just that derived flow action
            // type; EF Core skips the cast for flow actions of other types. So all four Include
            // chains are needed to cover approvers, signers, sign rules and approver rules.
            queryWithIncludes = queryWithIncludes
                .Include(d => d.FlowActions)
                    .ThenInclude(fa => ((Approver)fa).User)
                .Include(d => d.FlowActions)
                    .ThenInclude(fa => ((Entities.Signer)fa).User)
                .Include(d => d.FlowActions)
                    .ThenInclude(fa => ((SignRule)fa).SignRuleUsers)
                        .ThenInclude(sru => sru.User) 
                .Include(d => d.FlowActions)
                    .ThenInclude(fa => ((ApproverRule)fa).ApproverRuleUsers)
                        .ThenInclude(sru => sru.User);
        }

        Document? doc = await queryWithIncludes.FirstOrDefaultAsync();

        return doc ?? throw exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND, new { DocumentId = id });
    }

    /// <summary>
    /// The document's own automatic signature positioning (null: the instance default) and its
    /// signature sheet pages (null without a sheet).
    /// </summary>
    public async Task<(AutomaticSignaturePositioningModes? mode, int? sheetFirstPage, int? sheetPageCount)> SelectAutomaticSignaturePositioningAsync(Guid documentId)
    {
        // Projects just the three columns, so no entity is tracked. An unknown id yields (null,
        // null, null) rather than an error.
        var doc = await dbContext.Documents
            .Where(d => d.Id == documentId)
            .Select(d => new { d.AutomaticSignaturePositioningCode, d.SignatureSheetFirstPage, d.SignatureSheetPageCount })
            .FirstOrDefaultAsync();
        var code = doc?.AutomaticSignaturePositioningCode;
        // A stored code is turned into the enum through EnumEncoding; a null code stays null.
        return (code != null ? EnumEncoding.GetValue<AutomaticSignaturePositioningModes>(code) : null, doc?.SignatureSheetFirstPage, doc?.SignatureSheetPageCount);
    }

    public async Task<Document> SelectSimpleByIdAsync(Guid id, bool includeDeleted = false)
    {
        var query = selectDocumentsSimple().Where(d => d.Id == id);
        // A deleted document is found too when asked for (its events stay readable to restorers).
        if (includeDeleted)
            query = query.IgnoreQueryFilters();

        Document? doc = await query.FirstOrDefaultAsync();

        if (doc == null) 
            throw exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND, new { DocumentId = id });
            
        await loadDocumentUsersAndFolderAccessesAsync(query);

        return doc;
    }

    /// <summary>
    /// Has the same body as SelectSimpleByIdAsync.
    /// </summary>
    public async Task<Document> SelectSimpleSubscriptionByIdAsync(Guid id, bool includeDeleted = false)
    {
        var query = selectDocumentsSimple().Where(d => d.Id == id);
        if (includeDeleted)
            query = query.IgnoreQueryFilters();

        Document? doc = await query.FirstOrDefaultAsync();

        if (doc == null) 
            throw exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND, new { DocumentId = id });
            
        await loadDocumentUsersAndFolderAccessesAsync(query);
            
        return doc;
    }

    /// <summary>
    /// Applies the global query filters, and returns an empty list for a folder with no visible
    /// documents.
    /// </summary>
    public async Task<List<Document>> SelectSimpleByFolderIdAsync(Guid folderId)
    {
        var query = selectDocumentsSimple().Where(d => d.FolderId == folderId);

        List<Document> documents = await query.ToListAsync();

        await loadDocumentUsersAndFolderAccessesAsync(query);

        return documents;
    }

    /// <summary>
    /// Loads only CreatedBy and Subscription, with no users or folder accesses; a caller needing
    /// those must use one of the other reads.
    /// </summary>
    public async Task<List<Document>> SelectSimpleByIdsAsync(IEnumerable<Guid> ids)
    {
        return await selectDocumentsSimple().Where(d => ids.Contains(d.Id)).ToListAsync();
    }

    /// <summary>
    /// Only ids that are also in folderId are returned, so an id from another folder is dropped
    /// without error.
    /// </summary>
    public async Task<List<Document>> SelectByIdsAndFolderIdAsync(IEnumerable<Guid> ids, Guid folderId)
    {
        var query = dbContext.Documents.Where(d => ids.Contains(d.Id) && d.FolderId == folderId);

        var results = await addIncludes(query).ToListAsync();

        await loadDocumentPropertiesAsync(query);

        return results;
    }

    /// <summary>
    /// Throttling by IP is checked before any parsing or database work, so rejected callers never
    /// reach the query. The key is normalized with CodeGenerator.Parse and then matched exactly
    /// against Document.Key.
    /// </summary>
    public async Task<Document> SelectByKeyAsync(
        string key, 
        string ipAddress, 
        bool throwIfNotFound = true,
        bool throwIfNotSigned = false,
        bool isValidation = false,
        bool includeSecurityContext = false)
    {
        throttlingService.ProtectDocumentKeyQuery(ipAddress);

        string keyParsed = CodeGenerator.Parse(key);

        var query = dbContext.Documents.IgnoreQueryFilters().Where(d => d.Key == keyParsed);

        Document? document = await addIncludes(query, true, includeSecurityContext).FirstOrDefaultAsync();

        await loadDocumentPropertiesAsync(query);

        if(document == null & throwIfNotFound)
            throw this.exception.Api(ErrorCodes.DOCUMENT_NOT_FOUND_WITH_THIS_KEY);

        // A deleted document is returned instead of throwing only when
        // EnableDeletedDocumentValidation is on and the call is a validation. For example, flag on
        // and isValidation false still throws DOCUMENT_DELETED.
        bool isToThrowDeletedException = appGeneralConfig.EnableDeletedDocumentValidation && isValidation;

        if (document!=null && document.IsDeleted && !isToThrowDeletedException)
            throw this.exception.Api(ErrorCodes.DOCUMENT_DELETED);

        if(document!=null && throwIfNotSigned && string.IsNullOrEmpty(document.SignedDocument.CMSStorageId))
            throw this.exception.Api(ErrorCodes.DOCUMENT_NOT_SIGNED);

        // When throwIfNotFound is false and no document matches, this returns null despite the
        // non-nullable return type, so callers using that flag must check for null.
        return document!;
    }

    /// <summary>
    /// The date range is half-open: start is included and end is not. For example, 2 to 3 covers
    /// one whole day without overlapping the next range.
    /// </summary>
    public async Task<List<Document>> SelectByCreationDateAsync(
        DateTime startDateUtc, 
        DateTime endDateUtc, 
        Guid? userId = null, 
        Guid? organizationId = null,
        bool includeDeleted = false)
    {
        var query = dbContext.Documents
            .Where(d => d.CreationDateUtc >= startDateUtc && d.CreationDateUtc < endDateUtc)
            
            ;
        
        // This pairs each document with the DocumentUsers rows and keeps the pairs where the row
        // belongs to this document and to userId. Only documents linked to the user remain.
        if(userId.HasValue)
            query = query
                .SelectMany(q => dbContext.DocumentUsers, (q, du) => new {q, du})
                .Where(x => x.du.DocumentId == x.q.Id && x.du.UserId == userId)
                .Select(x => x.q);
                
        if(organizationId.HasValue)
            query = query
                .Where(d => d.SubscriptionId == organizationId);

        // IgnoreQueryFilters affects the whole EF Core query wherever it is placed, so adding it
        // after the other filters still removes the global filters.
        if(includeDeleted)
            query = query.IgnoreQueryFilters();            

        var queryWithIncludes = addIncludes(query);

        var result = await queryWithIncludes
            .OrderBy(d => d.CreationDateUtc)
            .ToListAsync();

        // These loads run after the main query has been materialized. They fill the flow actions
        // and observers, with their users, of the documents already tracked, one query for each
        // chain.
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((Approver)fa).User)
            .LoadAsync();
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((Entities.Signer)fa).User)
            .LoadAsync();
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((SignRule)fa).SignRuleUsers)
                .ThenInclude(sru => sru.User)
            .LoadAsync();
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((ApproverRule)fa).ApproverRuleUsers)
                .ThenInclude(sru => sru.User)
            .LoadAsync();
        await query.Include(d => d.Observers)
            .ThenInclude(o => o.User)
            .LoadAsync();

        return result;
    }

    /// <summary>
    /// Uses FirstAsync, so an unknown id throws the EF Core exception for an empty sequence rather
    /// than the DOCUMENT_NOT_FOUND API error.
    /// </summary>
    public async Task<Document> SelectByIdWithNotificationsAsync(Guid id)
    {
        var query = selectDocumentsSimple()
            .Include(d => d.Notifications)
                .ThenInclude(n => n.Evidences)
            .Where(d => d.Id == id);

        Document? doc = await query.FirstAsync();

        await loadDocumentUsersAndFolderAccessesAsync(query);

        return doc;
    }

    /// <summary>
    /// Loads the documents tracked, with their DocumentUsers and their folder's FolderAccesses, so
    /// a caller can change the user links and save them through the same context.
    /// </summary>
    public async Task<List<Document>> SelectByIdsToUpdateDocumentUsersAsync(IEnumerable<Guid> ids)
    {
        List<Document> documents = await dbContext.Documents
            .Include(d => d.DocumentUsers)
            .Include(d => d.Folder)
                .ThenInclude(f => f!.FolderAccesses)
            .Where(d => ids.Contains(d.Id))
            .ToListAsync();

        return documents;
    }

    /// <summary>
    /// Returns the query unexecuted and with filters ignored, so a caller can add paging or further
    /// filters before running it.
    /// </summary>
    public IQueryable<Document> SelectByCreationDateQuery(DateTime startDateUtc, DateTime endDateUtc)
    {
        var query = selectDocumentsSimple().IgnoreQueryFilters()
            .Where(d => d.CreationDateUtc >= startDateUtc && d.CreationDateUtc < endDateUtc);

        return query;
    }
    
    public async Task<List<Document>> SelectByCreationDateAsync(DateTime startDateUtc, DateTime endDateUtc)
    {
        var query = SelectByCreationDateQuery(startDateUtc, endDateUtc);

        var result = await query
            .OrderBy(d => d.CreationDateUtc)
            .ToListAsync();

        return result;
    }
    
    
    /// <summary>
    /// Pages through one organization's documents. Ordering by Id keeps the page boundaries stable,
    /// so offset 0 and then offset max read consecutive, non-overlapping slices. The navigations
    /// are loaded by two extra queries over the same page.
    /// </summary>
    public async Task<List<Document>> SelectBySubscriptionToUpdateDocumentUsersAsync(Guid subscriptionId, int offset, int max)
    {
        var query = dbContext.Documents.Where(d => d.SubscriptionId == subscriptionId).OrderBy(d => d.Id).Skip(offset).Take(max);

        List<Document> documents = await query.ToListAsync();

        await query.Include(d => d.DocumentUsers).LoadAsync();
        await query.Include(d => d.Folder).ThenInclude(f => f!.FolderAccesses).LoadAsync();

        return documents;
    }

    /// <summary>
    /// Documents of the organization with no folder, with their DocumentUsers included; global
    /// filters apply.
    /// </summary>
    public Task<List<Document>> SelectDocumentsWithoutFolderToUpdate(Guid subscriptionId)
    {
        return dbContext.Documents.Include(d => d.DocumentUsers)
            .Where(d => d.SubscriptionId == subscriptionId && d.FolderId == null).ToListAsync();
    }

    public async Task<List<Document>> SelectInFolderByCreationDateAsync(Guid folderId, DateTime startDateUtc, DateTime endDateUtc)
    {
        var query = dbContext.Documents.Where(d =>
            d.FolderId == folderId && d.CreationDateUtc >= startDateUtc && d.CreationDateUtc < endDateUtc);

        var results = await addIncludes(query).ToListAsync();

        await loadDocumentPropertiesAsync(query);

        return results;
    }
    /// <summary>
    /// Fills every navigation that detailed document reads rely on, one LoadAsync per Include
    /// chain. Each chain runs as its own database query, and the cancellation token is passed to
    /// each. User identifiers are loaded only where DeleteDateUtc is null, so deleted identifiers
    /// never show up on the tracked users.
    /// </summary>
    private async Task loadDocumentPropertiesAsync(IQueryable<Document> query, CancellationToken ct = default)
    {
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((Approver)fa).User)
                .ThenInclude(u => u!.Identifiers.Where(i => i.DeleteDateUtc == null))
            .LoadAsync(ct);
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((Entities.Signer)fa).User)
                .ThenInclude(u => u!.Identifiers.Where(i => i.DeleteDateUtc == null))
            .LoadAsync(ct);
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((SignRule)fa).SignRuleUsers)
                .ThenInclude(sru => sru.User)
                    .ThenInclude(u => u!.Identifiers.Where(i => i.DeleteDateUtc == null))
            .LoadAsync(ct);
        await query.Include(d => d.FlowActions)
            .ThenInclude(fa => ((ApproverRule)fa).ApproverRuleUsers)
                .ThenInclude(sru => sru.User)
                    .ThenInclude(u => u!.Identifiers.Where(i => i.DeleteDateUtc == null))
            .LoadAsync(ct);
        await query.Include(d => d.Observers)
            .ThenInclude(o => o.User)
                .ThenInclude(u => u!.Identifiers.Where(i => i.DeleteDateUtc == null))
            .LoadAsync(ct);
        await query.Include(d => d.DocumentUsers).LoadAsync(ct);
        // Each DocumentMark also brings its SignRuleUser, so marks can be matched to the users of
        // the sign rules loaded above.
        await query.Include(d => d.DocumentMarks)
            .ThenInclude(dm => dm.SignRuleUser).LoadAsync(ct);
        await query.Include(d => d.Folder)
            .ThenInclude(f => f!.FolderAccesses).LoadAsync(ct);
        await query.Include(d => d.DocumentTags)
            .LoadAsync(ct);
    }

    /// <summary>
    /// The smaller follow-up load used by the simple reads: document users and the folder's access
    /// list, the data needed for access checks.
    /// </summary>
    private async Task loadDocumentUsersAndFolderAccessesAsync(IQueryable<Document> query)
    {
        await query.Include(d => d.DocumentUsers)
            .LoadAsync();
        await query.Include(d => d.Folder)
            .ThenInclude(f => f!.FolderAccesses).LoadAsync();
    }

    /// <summary>
    /// The application's paged document list. Its own documents are the ones it created. Roles
    /// granting ManageOrganizationDocuments widen this to every document of its organization and
    /// drop the per-user condition.
    /// </summary>
    public async Task<PaginatedSearchResponse<DocumentListModel>> SelectPaginatedByApplicationAsync(
        Application application, 
        ClaimsPrincipal claimsPrincipal, 
        DocumentListParameters searchParams)
    {
        // The application's roles on its organization (the engine's per-subscription role claims).
        var claimsRoles = application.SubscriptionId.HasValue
            ? claimsPrincipal.GetRoles<Roles>(application.SubscriptionId.Value) : new List<Roles>();
        
        // Roles that manage the organization's documents show every document of the application's
        // organization.
        bool userCanAccessAll = roleAuthorizationService.GetPermissionsFromRoles(claimsRoles)
            .Contains(Permissions.ManageOrganizationDocuments);
        {
            // In dashboard mode 0 the agent id from the claims narrows the list to documents that
            // agent created or is linked to. In other modes, or with no agent id, Guid.Empty is
            // used as the user id.
            var userId = searchParams.DashboardMode == 0 ? claimsPrincipal.GetAgentId() ?? Guid.Empty : Guid.Empty;  
            
            //depending on the role, we need to filter the output of the query
            var query = dbContext.Documents
                .Where(d => 
                    // The application's documents are those it created (the model keeps no other
                    // link to an application).
                    (d.CreatedById == application.Id || userCanAccessAll && d.SubscriptionId == application.SubscriptionId) && (
                        d.CreatedById == userId || 
                        d.DocumentUsers.Any(du => du.UserId == userId) || 
                        userCanAccessAll)
                );

            // The tag filter is applied before the counts, so both counts include only tagged
            // documents.
            if(searchParams.TagId.HasValue)
                query = query.Where(d => d.DocumentTags.Any(t => t.Id == searchParams.TagId.Value)); 

            int totalCount = await query.CountAsync();

            IQueryable<Document> queryAfterSearch = query
                .Include(d => d.CreatedBy)
                .Include(d => d.DocumentUsers)
                .Include(d => d.Subscription);    
            
            // Includes do not change the row count, so before any search this equals totalCount.
            int filteredCount = await queryAfterSearch.CountAsync();

            if (!String.IsNullOrWhiteSpace(searchParams.Search))
            {
                queryAfterSearch = queryAfterSearch.Where(d
                    => d.Name.Contains(searchParams.Search)
                       || (d.CreatedBy != null && d.CreatedBy.Name!.Contains(searchParams.Search))
                       || d.CreationDateUtc.ToString().Contains(searchParams.Search)
                       || d.Key.Contains(searchParams.Search)
                       || d.Subscription.Name.Contains(searchParams.Search));

                filteredCount = await queryAfterSearch.CountAsync();
            }

            IQueryable<Document> queryAfterSort = queryAfterSearch
                .Include(d => d.SignedDocument) 
                .Include(d => d.CreatedBy) 
                .Include(d => d.Subscription); 
            
            queryAfterSort = queryAfterSort.OrderByDescending(d => d.CreationDateUtc);

            // Keeps the page inside the results and writes the new start back into searchParams.
            // Start=40, Length=20 and 35 matches give Start=15, so rows 15 to 34 are shown; with
            // 10 matches, Max(0,-10) gives Start=0.
            searchParams.Start = searchParams.Start < filteredCount ? searchParams.Start : Math.Max(0, filteredCount - searchParams.Length);
            var docs = await queryAfterSort.Skip(searchParams.Start).Take(searchParams.Length).ToListAsync();

            // Tags for just the documents on this page, in one call. A document with no entry gets
            // null passed to ToListModel.
            var tagsDictionary = await documentTagRepository
                .SelectByDocumentIdsAsync(docs.Select(d => d.Id).ToList());
            
            return new PaginatedSearchResponse<DocumentListModel>(docs.Select(d => mc.ToListModel(d, 
                tagsDictionary.ContainsKey(d.Id) ? tagsDictionary[d.Id] : null!)), filteredCount);
        }
    }

    /// <summary>
    /// The documents the agent may restore, newest first: the deleted ones (isDeleted) or else the canceled or
    /// expired ones, of the organizations in the scope or deleted/canceled by the agent itself; with the list's
    /// document search.
    /// </summary>
    public async Task<PaginatedSearchResponse<DocumentListModel>> SelectRecoverablePaginatedAsync(
        SubscriptionScope scope,
        DocumentListParameters searchParams,
        bool isDeleted,
        Guid agentId)
    {
        // Copied into locals so EF Core can translate the flag and the id list as query
        // parameters.
        var all = scope.All;
        var subscriptionIds = scope.SubscriptionIds.ToList();
        // Filters are ignored so deleted documents can be listed. An agent also sees documents
        // whose status it changed, even outside the scope.
        var query = dbContext.Documents.IgnoreQueryFilters()
            .Where(d => all || subscriptionIds.Contains(d.SubscriptionId) || d.StatusUpdatedById == agentId)
            .WithSearchFilter(dbContext, searchParams, identifierScopeConfig, false);
        // isDeleted picks one of two disjoint sets: deleted documents, or documents that are not
        // deleted but whose status is canceled or expired.
        query = isDeleted
            ? query.Where(d => d.IsDeleted)
            : query.Where(d => !d.IsDeleted).WithStatus(DocumentFilterStatus.CanceledOrExpired);

        // The total is counted before paging. Start is used as given, so a start past the end
        // gives an empty page with a non-zero count.
        var count = await query.CountAsync();
        var docs = await addIncludes(query, includeStatusUpdatedBy: true)
            .OrderByDescending(d => d.CreationDateUtc)
            .Skip(searchParams.Start).Take(searchParams.Length)
            .ToListAsync();
        var tagsDictionary = await documentTagRepository.SelectByDocumentIdsAsync(docs.Select(d => d.Id).ToList());
        return new PaginatedSearchResponse<DocumentListModel>(docs.Select(d => mc.ToListModel(d,
            tagsDictionary.ContainsKey(d.Id) ? tagsDictionary[d.Id] : null!)), count);
    }

    /// <summary>
    /// The organizations the documents belong to (each once), deleted documents included.
    /// </summary>
    public Task<List<Guid>> SelectSubscriptionIdsAsync(List<Guid> documentIds)
        => dbContext.Documents.IgnoreQueryFilters()
            .Where(d => documentIds.Contains(d.Id))
            .Select(d => d.SubscriptionId)
            .Distinct()
            .ToListAsync();

    /// <summary>
    /// The organization's document list. Filters are ignored from the start, so deleted documents
    /// are listed and counted too.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrganizationDocumentListModel>> SelectPaginatedByOrganizationAsync(
        Guid subId,
        OrganizationDocumentListParameters searchParams)
    {
        var query = dbContext.Documents
            .Where(d => d.SubscriptionId == subId)
            .IgnoreQueryFilters();

        if(searchParams.TagId.HasValue)
            query = query.Where(d => d.DocumentTags.Any(t => t.Id == searchParams.TagId.Value)); 
            
        int totalCount = await query.CountAsync();

        IQueryable<Document> queryAfterSearch = query
            .Include(d => d.CreatedBy)   
            .Include(d => d.SecurityContext)
            .Include(d => d.Subscription);    
        
        int filteredCount = await queryAfterSearch.CountAsync();

        if (!String.IsNullOrWhiteSpace(searchParams.Search))
        {
            // Besides the document fields, the search also matches active identifiers of signers
            // and approvers in the flow actions. The Id is compared
            // case-insensitively.
            queryAfterSearch = queryAfterSearch.Where(d
                => d.Name.Contains(searchParams.Search)
                    || d.Id.ToString().ToLower().Contains(searchParams.Search.ToLower())
                    || d.Key.Contains(searchParams.Search)
                    || (d.CreatedBy != null && d.CreatedBy.Name!.Contains(searchParams.Search))
                    || d.CreationDateUtc.ToString().Contains(searchParams.Search)
                    || d.FlowActions.Any(fa => fa is Approver &&
                        ((Approver)fa).User != null && ((Approver)fa).User!.Identifiers
                        .Any(i => i.DeleteDateUtc == null && i.Value.Contains(searchParams.Search)))
                    || d.FlowActions.Any(fa => fa is Entities.Signer &&
                        ((Entities.Signer)fa).User != null && ((Entities.Signer)fa).User!.Identifiers
                        .Any(i => i.DeleteDateUtc == null && i.Value.Contains(searchParams.Search)))
                    || d.Subscription.Name.Contains(searchParams.Search));

            filteredCount = await queryAfterSearch.CountAsync();
        }

        IQueryable<Document> queryAfterSort = queryAfterSearch
            .Include(d => d.SignedDocument)
            .Include(d => d.CreatedBy) 
            .Include(d => d.Subscription); 
        
        // Columns 0 and 1 both sort by creation date only. Any other column also sorts ties by Id,
        // so rows created at the same moment keep a fixed order across pages.
        if (searchParams.OrderColumn == 0 || searchParams.OrderColumn == 1)
            queryAfterSort = queryAfterSort.OrderByDescending(d => d.CreationDateUtc);
        else
            queryAfterSort = queryAfterSort.OrderByDescending(d => d.CreationDateUtc).ThenBy(d => d.Id);

        // Same clamp as the application list: a start past the last match moves back to the last
        // full page, or to 0.
        searchParams.Start = searchParams.Start < filteredCount ? searchParams.Start : Math.Max(0, filteredCount - searchParams.Length);
        var docs = await queryAfterSort.Skip(searchParams.Start).Take(searchParams.Length).ToListAsync();
        return new PaginatedSearchResponse<OrganizationDocumentListModel>(docs.Select(d => mc.ToOrganizationListModel(d)), filteredCount);
    }
    
    /// <summary>
    /// Adds up the stored bytes of the organization: each document's own FileSize, then its
    /// DocumentFiles and Attachments. Concat keeps every value, even equal ones, so nothing is
    /// counted once for several rows.
    /// </summary>
    public async Task<long> SelectTotalStorageUsedBySubscriptionIdAsync(Guid id)
    {
        var documentsQuery = dbContext.Documents
            .Where(d => d.SubscriptionId == id) 
            .Select(d => d.FileSize);

        // The file and attachment queries reach the organization through their Document
        // navigation, so each is filtered by its parent document's subscription.
        var documentsFilesQuery = dbContext.DocumentFiles
            .Where(df => df.Document.SubscriptionId == id)
            .Select(df => df.FileSize);

        var attachmentsQuery = dbContext.Attachments
            .Where(a => a.Document.SubscriptionId == id)
            .Select(a => a.FileSize);

        return await documentsQuery.Concat(documentsFilesQuery).Concat(attachmentsQuery).SumAsync();
    }

    /// <summary>
    /// The most recent version by CreationDateUtc, or null when the document has none.
    /// </summary>
    public async Task<DocumentVersion?> GetLatestVersionByDocumentIdAsync(Guid id)
    {
        var latestVersion = await dbContext.DocumentVersions
            .Where(dv => dv.DocumentId == id)
            .OrderByDescending(dv => dv.CreationDateUtc)
            .FirstOrDefaultAsync();

        return latestVersion;
    }

    /// <summary>
    /// Loads every flow action of the given documents, with the users of each flow action type, in
    /// one list. The list is sorted by Step across all documents together and then converted to
    /// user-name models.
    /// </summary>
    public async Task<DocumentPendingFlowActionsResponse> SelectDocumentPendingFlowActionsByIdsAsync(List<Guid> documentIds)
    {
        var flowActions = await dbContext.FlowActions
            .Include(fa => ((Approver)fa).User)
            .Include(fa => ((Entities.Signer)fa).User)
            .Include(fa => ((ApproverRule)fa).ApproverRuleUsers)
                .ThenInclude(aru => aru.User)
            .Include(fa => ((SignRule)fa).SignRuleUsers)
                .ThenInclude(sru => sru.User)
            .Where(fa => documentIds.Contains(fa.DocumentId))
            .OrderBy(fa => fa.Step)
            .ToListAsync();
            
        var response = new DocumentPendingFlowActionsResponse(flowActions.ConvertAll(mc.ToFlowActionUserNamesModel));

        return response;
    }

    /// <summary>
    /// True only when the document exists, passes the global filters and has DisableNotifications
    /// set; an unknown id gives false.
    /// </summary>
    public async Task<bool> SelectIsDocumentNotificationsDisabledAsync(Guid documentId)
    {
        return await dbContext.Documents
            .AnyAsync(d => d.Id == documentId && d.DisableNotifications);
    }
    
    /// <summary>
    /// Executes bulk update in batches to avoid SQL Server lock timeout.
    /// </summary>
    /// <param name="predicate">Expression to filter documents to update</param>
    /// <param name="setters">Expression with property assignments (e.g., d => d.StatusId = value)</param>
    public async Task BatchUpdateAsync(
        System.Linq.Expressions.Expression<Func<Document, bool>> predicate,
        Action<UpdateSettersBuilder<Document>> setters)
    {
        // Repeats full batches until one comes back short. For example, 12000 matching rows take
        // three rounds (5000, 5000, 2000), and exactly 10000 end with a round that updates 0. The
        // setters must make the updated rows stop matching predicate. Otherwise each round takes
        // the same rows again and the loop keeps running as long as 5000 or more rows match.
        int affected;
        do
        {
            // Each ExecuteUpdateAsync runs directly in the database without loading entities, so
            // documents already tracked by this context keep their old values in memory.
            affected = await dbContext.Documents
                .Where(predicate)
                .Take(BulkUpdateBatchSize)
                .ExecuteUpdateAsync(setters);
        }
        while (affected == BulkUpdateBatchSize);
    }
}
