/*
 * Reads the document-user rows of one user and turns them into lists, counts and pages for
 * document listings. Most reads start from selectDocumentUsers, which limits rows to the user and
 * can narrow them by a participant search. That search first resolves matching user ids in
 * filterUserIdsAsync and then runs a raw SQL EXISTS query over the document's flow actions. The
 * result then goes through the shared WithFilter step. Paged methods order by
 * DocumentUpdateDateUtc descending, project only the columns the list models need, and compute a
 * separate total with TresholdCountDocumentUserAsync.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities.Predicates;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.Data.SqlClient;

namespace Melsano.Signer.Site.Business.Repositories;
public partial class DocumentUserRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    /// <summary>
    /// Kept as IOptions and read through .Value at each use, while identifierScopeConfig is
    /// unwrapped once in the constructor.
    /// </summary>
    private readonly IOptions<BatchesConfig> batchesConfig;
    private readonly DocumentTagRepository documentTagRepository;
    private readonly IOptions<TotalsConfig> totalsConfig;
    private readonly IdentifierScopeConfig identifierScopeConfig;
    private readonly ModelConverter mc;

    public DocumentUserRepository(
        AppDbContext dbContext,
        ModelConverter mc,
        ExceptionBuilder exception,
        IOptions<BatchesConfig> batchesConfig,
        DocumentTagRepository documentTagRepository,
        IOptions<TotalsConfig> totalsConfig,
        IOptions<IdentifierScopeConfig> identifierScopeConfig
        )
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.exception = exception;
        this.batchesConfig = batchesConfig;
        this.documentTagRepository = documentTagRepository;
        this.totalsConfig = totalsConfig;
        this.identifierScopeConfig = identifierScopeConfig.Value;
    }

    /// <summary>
    /// Never returns null: a missing id raises the DOCUMENT_USER_NOT_FOUND_BY_ID API error with the
    /// id as data.
    /// </summary>
    public async Task<DocumentUser> SelectByIdAsync(Guid id)
    {
        var item = await dbContext.DocumentUsers.FirstOrDefaultAsync(du => du.Id == id);
        return item
            ?? throw exception.Api(ErrorCodes.DOCUMENT_USER_NOT_FOUND_BY_ID, new { id = id });
    }

    /// <summary>
    /// True only when the user is linked to the document and that document belongs to the given
    /// subscription, so a matching document in another subscription gives false.
    /// </summary>
    public async Task<bool> HasUserAsync(Guid subscriptionId, Guid documentId, Guid userId)
    {
        bool hasUser = await dbContext.DocumentUsers.AnyAsync(du => du.UserId == userId && du.DocumentId == documentId && du.Document.SubscriptionId == subscriptionId);
        return hasUser;
    }

    /// <summary>
    /// Three cases pick the base query. With a participant search and a non-empty id list, raw SQL
    /// is used. With a participant search and an empty list, no participant matched. In every other
    /// case the rows are simply limited to userId. Whichever base is chosen, the same WithFilter
    /// step then applies isConcluded, status and the advanced parameters.
    /// </summary>
    private IQueryable<DocumentUser> selectDocumentUsers(Guid userId, bool? isConcluded = null, DocumentFilterStatus? status = null, AdvancedSearchParameters? advancedParameters = null, List<Guid>? filteredUserIds = null)
    {
        
        IQueryable<DocumentUser> query;

        if(advancedParameters != null
            && advancedParameters.ParticipantQueryType != null 
            && !string.IsNullOrEmpty(advancedParameters.ParticipantQ))
        {
            // A null list comes from filterUserIdsAsync when it found no participant filter, so
            // this falls back to the plain per-user query.
            if(filteredUserIds != null)
            {
                if(filteredUserIds.Any())
                {
                    // Item1 holds the SQL parameters and Item2 the IN-list text that refers to
                    // them. The userId parameter is added to the same list so that one array
                    // serves the whole statement.
                    var tuple = filteredUserIds.ToSqlParameters();
                    var parameters = tuple.Item1;
                    var inClauseForSql = tuple.Item2;

                    parameters.Add(new SqlParameter("userId", userId));
                    
                    // A row is kept when the same document has a flow action whose signer, user,
                    // sign-rule user or approver-rule user is one of the matched ids. The LEFT
                    // JOINs keep actions that have no rule users, so their own Signer_UserId and
                    // UserId columns can still match.
                    query = dbContext.DocumentUsers.FromSqlRaw($@"
						SELECT du.*
						FROM ""DocumentUsers"" AS du
						WHERE du.""UserId"" = @userId AND EXISTS (
						SELECT 1
						FROM ""FlowActions"" AS fa
						LEFT JOIN ""SignRuleUsers"" AS sru ON sru.""SignRuleId"" = fa.""Id""
						LEFT JOIN ""ApproverRuleUsers"" AS aru ON aru.""ApproverRuleId"" = fa.""Id""
						WHERE fa.""DocumentId"" = du.""DocumentId"" AND 
						(fa.""Signer_UserId"" IN ({inClauseForSql}) OR fa.""UserId"" IN ({inClauseForSql}) OR sru.""UserId"" IN ({inClauseForSql}) OR aru.""UserId"" IN ({inClauseForSql})))
					", parameters.ToArray());
                }
                else
                {
                    query = dbContext.DocumentUsers
                    .Where(du => du.Id == Guid.Empty);
                }
            }
            else
            {
                query = dbContext.DocumentUsers
                    .Where(du => du.UserId == userId);
            }
            
        }
        else
        {
            query = dbContext.DocumentUsers
            .Where(du => du.UserId == userId);
        }

        query = query.WithFilter(dbContext, isConcluded, status, advancedParameters);
        return query;
    }

    /// <summary>
    /// Fetches one page at the current Offset and Limit. The participant ids are resolved again on
    /// every call, and Document, Signer and SignRule are loaded with each row.
    /// </summary>
    private async Task<List<DocumentUser>> selectPaginatedByDocumentListParamsAsync(Guid userId, DocumentListParameters searchParams)
    {
        var filteredUserIds = await filterUserIdsAsync(searchParams);

        var selectQuery = selectDocumentUsers(userId, searchParams, filteredUserIds)
        .Include(e => e.Document)
        .Include(e => e.Signer)
        .Include(e => e.SignRule);

        var query = selectQuery.OrderByDescending(e => e.DocumentUpdateDateUtc)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var items = await query;
        return items;
    }
    /// <summary>
    /// Collects up to n rows in pages no larger than MaxItemsRetrievedFromDatabase. For example,
    /// with n = 200 and a maximum of 100, Limit is 100: two full pages give 200 rows and the loop
    /// stops.
    /// </summary>
    public async Task<List<DocumentUser>> SelectTopNByDocumentListParamsAsync(int n, Guid userId, DocumentListParameters searchParams)
    {
        // This mutates the caller's searchParams, so after the call Offset points past the last
        // row read.
        searchParams.Offset = 0;
        searchParams.Limit = Math.Min(n, batchesConfig.Value.MaxItemsRetrievedFromDatabase);

        var resultList = new List<DocumentUser>();
        List<DocumentUser> items;

        do
        {
            items = await selectPaginatedByDocumentListParamsAsync(userId, searchParams);

            resultList.AddRange(items);

            // Offset advances by the number of rows actually returned, so a short page also ends
            // the loop through the Limit check.
            searchParams.Offset += items.Count;
        }
        while(items.Count > 0 && items.Count == searchParams.Limit && resultList.Count < n);

        return resultList;
    }

    public async Task<(List<DocumentUser>, int)> SelectRecentPendingByUserAsync(Guid userId, DocumentRecentPendingParameters searchParams, int n = 10)
    {

        // Caps the page at 100 rows whatever the caller asks for.
        n = Math.Min(n, 100);

        var query = selectDocumentUsers(userId, searchParams.ToDocumentListParam());
        // The projection builds new DocumentUser and Document objects holding only the listed
        // columns. Subscription and Folder are rebuilt through FromQuery from the joined values.
        var documentUsers = await query
            .AsNoTracking()
            .Include(e => e.Document)
            .Include(e => e.Document.Folder)
            .Include(e => e.Document.Subscription)
            .OrderByDescending(e => e.DocumentUpdateDateUtc)
            .Take(n)
            .Select(du => new DocumentUser()
            {
                SignerId = du.SignerId,
                ApproverId = du.ApproverId,
                SignRuleId = du.SignRuleId,
                DocumentId = du.DocumentId,
                Document = new Document
                {
                    Id = du.Document.Id,
                    Name = du.Document.Name,
                    StatusCode = du.Document.StatusCode,
                    IsDeleted = du.Document.IsDeleted,
                    CreationDateUtc = du.Document.CreationDateUtc,
                    UpdateDateUtc = du.Document.UpdateDateUtc,
                    SubscriptionId = du.Document.SubscriptionId,
                    Subscription = Subscription.FromQuery(du.Document.SubscriptionId, du.Document.Subscription.Name, du.Document.Subscription.OwnerId),
                    FolderId = du.Document.FolderId,
                    Folder = Folder.FromQuery(du.Document.FolderId, du.Document.Folder.Name, du.Document.Folder.ParentFolderId)
                }
            })
            .ToListAsync();

        // The count is taken on the unordered, unpaged query and receives the fetched row count
        // alongside the limits.
        var totalCount = await query.TresholdCountDocumentUserAsync(100, n, 0, documentUsers.Count);
        return (documentUsers, totalCount);
    }
    /// <summary>
    /// Runs two separate counts for the same user: all pending, unconcluded documents, and the same
    /// set narrowed with PendingForMe.
    /// </summary>
    public async Task<DocumentRecentCountResponse> CountRecentPendingByUserAsync(Guid userId)
    {
        var totalPending = await selectDocumentUsers(userId, new DocumentListParameters
        {
            IsConcluded = false,
            Status = DocumentFilterStatus.Pending
        }).TresholdCountDocumentUserAsync(100, 100, 0, 100);

        var totalPendingForMe = await selectDocumentUsers(userId, new DocumentListParameters
        {
            IsConcluded = false,
            Status = DocumentFilterStatus.Pending,
            PendingForMe = true
        }).TresholdCountDocumentUserAsync(100, 100, 0, 100);
        return new DocumentRecentCountResponse
        {
            TotalPending = totalPending,
            TotalPendingForMe = totalPendingForMe
        };
    }

    /// <summary>
    /// Returns null when no participant search is requested. It returns an empty list for a query
    /// type outside the four handled, and otherwise the ids of every user that matches. Callers
    /// distinguish null from empty.
    /// </summary>
    private async Task<List<Guid>?> filterUserIdsAsync(AdvancedSearchParameters searchParams)
    {
        List<Guid>? userIds = null;
        if (searchParams.ParticipantQueryType != null && !string.IsNullOrEmpty(searchParams.ParticipantQ))
        {
            var userQuery = dbContext.Users
           .AsQueryable();
            switch (searchParams.ParticipantQueryType)
            {
                case ParticipantQueryTypes.Name:
                    // AsExpandableEFCore from LinqKit lets the predicate expressions from
                    // UserPredicates be expanded so EF Core can translate them to SQL.
                    userQuery = userQuery.AsExpandableEFCore().Where(UserPredicates.NameMatcher(searchParams.ParticipantQ));
                    break;
                case ParticipantQueryTypes.Email:
                    userQuery = userQuery.AsExpandableEFCore().Where(UserPredicates.EmailMatcher(searchParams.ParticipantQ));
                    break;

                case ParticipantQueryTypes.Identifier:
                    // Whether a user may hold several identifiers changes how the identifier is
                    // matched.
                    userQuery = userQuery.AsExpandableEFCore().Where(UserPredicates.IdentifierMatcher(searchParams.ParticipantQ, identifierScopeConfig.EnableMultipleIdentifiersPerUser));
                    break;
                case ParticipantQueryTypes.PhoneNumber:
                    userQuery = userQuery.AsExpandableEFCore().Where(UserPredicates.PhoneMatcher(searchParams.ParticipantQ));
                    break;
                default:
                    return new List<Guid>();
            }
            userIds = await userQuery.Select(u => u.Id).ToListAsync();

            return userIds;
        }

        return userIds;
    }
    /// <summary>
    /// The participant filter is resolved once and reused both for the page and for the total
    /// count.
    /// </summary>
    public async Task<PaginatedSearchResponse<DocumentListModel>> SelectPaginatedByUserAsync(DocumentListParameters searchParams, Guid userId)
    {
        var filteredUserIds = await filterUserIdsAsync(searchParams);

        var query = selectDocumentUsers(userId, searchParams, filteredUserIds);
        var items = await selectFieldsWithSearchParams(query, searchParams)
        .ToListAsync();

        var docTags = await documentTagRepository
        .SelectByDocumentIdsAsync(items.ConvertAll(i => i.DocumentId)); // tags irão aparecer somente nos items retornados na pagina corrente!
        
        var tagsDictionary = docTags;

        // A document with no entry in the tag dictionary gets null tags.
        var models = items.Select(i => mc.ToListModel(
            i,
            userId,
            tagsDictionary.ContainsKey(i.DocumentId) ? tagsDictionary[i.DocumentId] : null 
            )); // mapear tags para os documentos

        // HideDocumentPaginationTotalTreshold and HideDocumentPaginationTotal come from
        // configuration and are passed to the count with the page's item count.
        int totalCount = await query.TresholdCountDocumentUserAsync(
            totalsConfig.Value.HideDocumentPaginationTotalTreshold,
            searchParams,
            items.Count,
            totalsConfig.Value.HideDocumentPaginationTotal);

        return new PaginatedSearchResponse<DocumentListModel>(models, totalCount);
    }

    /**
    AsNoTracking
    possibility of not duplicating entity in database in case of editing list item and submitting it
    https://www.entityframeworktutorial.net/efcore/working-with-dbset.aspx#:~:text=AsNoTracking()%3B%20var%20untrackedEntity%20%3D%20dbSet.-,AsNoTracking()%20(%3D%3D%3D%20AsTracking(QueryTrackingBehavior))%20represents%20the%20setting%20that%20disables%20change%20tracking,-changes%20for%20all
    **/
    private IQueryable<DocumentUser> selectFieldsWithSearchParams(IQueryable<DocumentUser> query, PaginatedSearchParams searchParams)
    {
        // The ordering must come before Skip and Take so that consecutive offsets page through a
        // consistent sequence.
        return query
            .Include(e => e.Document)
            .Include(e => e.Document.Folder)
            .Include(e => e.Document.Subscription)
            .OrderByDescending(e => e.DocumentUpdateDateUtc)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .AsNoTracking()
            .Select(du => new DocumentUser()
            {
                SignerId = du.SignerId,
                ApproverId = du.ApproverId,
                SignRuleId = du.SignRuleId,
                ApproverRuleId = du.ApproverRuleId,
                IsPending = du.IsPending,
                DocumentId = du.DocumentId,
                Document = new Document
                {
                    Id = du.Document.Id,
                    Name = du.Document.Name,
                    TypeCode = du.Document.TypeCode,
                    CreationDateUtc = du.Document.CreationDateUtc,
                    UpdateDateUtc = du.Document.UpdateDateUtc,
                    SubscriptionId = du.Document.SubscriptionId,
                    Subscription = Subscription.FromQuery(du.Document.SubscriptionId, du.Document.Subscription.Name, du.Document.Subscription.OwnerId),
                    FolderId = du.Document.FolderId,
                    Folder = Folder.FromQuery(du.Document.FolderId, du.Document.Folder.Name, du.Document.Folder.ParentFolderId)
                }
            });
    }

    public async Task<PaginatedSearchResponse<DocumentListModel>> SelectRecentPaginatedByUserAsync(Guid userId, PaginatedSearchParams searchParams)
    {
        // No participant or status filters apply here, only the user, and optionally a substring
        // match on the document name.
        var query = selectDocumentUsers(userId);
        if (!string.IsNullOrEmpty(searchParams.Q))
        {
            query = query.Where(d => d.Document.Name.Contains(searchParams.Q));
        }

        var items = await selectFieldsWithSearchParams(query, searchParams)
        .ToListAsync();

        // Counted on the filtered but unpaged query, with a fixed 100 and true instead of the
        // configured values.
        int totalCount = await query.TresholdCountDocumentUserAsync(
            100,
            searchParams,
            items.Count,
            true);

        var models = items.Select(i => mc.ToListModel(i, userId));

        return new PaginatedSearchResponse<DocumentListModel>(models, totalCount);
    }

    [Obsolete("Use the simpler version that returns only list of ids")]
    public async Task<List<DocumentUser>> SelectByDocumentIdsAsync(Guid userId, IEnumerable<Guid> documentIds)
    {
        // Loads full tracked entities with document, folder and subscription for the documents the
        // user is linked to. The documentIds collection is turned into an IN condition.
        var query = selectDocumentUsers(userId).Include(e => e.Document)
        .Include(e => e.Document.Folder)
        .Include(e => e.Document.Subscription)
        .Where(du => documentIds.Contains(du.DocumentId));

        var items = await query
        .OrderByDescending(e => e.DocumentUpdateDateUtc)
        .ToListAsync();

        return items;
    }

    /// <summary>
    /// Returns only the DocumentId of each matching row, so no related entities are loaded.
    /// </summary>
    public async Task<List<Guid>> SelectByDocumentIdsSimpleAsync(Guid userId, IEnumerable<Guid> documentIds)
    {
        var query = selectDocumentUsers(userId).Where(d => documentIds.Contains(d.DocumentId));

        var items = await query.Select(du => du.DocumentId).ToListAsync();
        return items;
    }

}
