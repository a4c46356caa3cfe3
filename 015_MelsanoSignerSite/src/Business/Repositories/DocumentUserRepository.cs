/*
 * Reads the rows that link users to documents (DocumentUser) for the list, search, recent and
 * pending views. Every list query starts from selectDocumentUsers, which uses one of two paths.
 * Normally it filters on the user's id. When a participant search has resolved matching user ids,
 * it instead runs raw SQL that keeps the user's rows whose document has a flow action involving
 * those users. Both paths then pass through WithFilter and any list-specific narrowing. Whether
 * ordering and status checks read copies stored on the DocumentUser row or join Document is
 * decided once per instance from the cached backfill flag.
 */
using LinqKit;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Predicates;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

using System.Linq.Expressions;
using System.Security.Claims;

namespace Melsano.Signer.Site.Business.Repositories {
	public partial class DocumentUserRepository {
		private readonly AppDbContext dbContext;
		private readonly ExceptionBuilder exception;
		private readonly IOptions<BatchesConfig> batchesConfig;
		private readonly DocumentTagRepository documentTagRepository;
		private readonly IOptions<TotalsConfig> totalsConfig;
		private readonly IdentifierScopeConfig identifierScopeConfig;
		private readonly ModelConverter mc;
		/// <summary>
		/// Read once from configuration and passed both to the name matcher and to WithFilter, so
		/// name searches can also match social names when the flag is enabled.
		/// </summary>
		private readonly bool searchSocialName;
		private readonly DocumentUserDenormalizationState denormalizationState;
		/// <summary>
		/// Null until the first query asks for it, then holds the backfill answer for the rest of
		/// this instance's life.
		/// </summary>
		private bool? backfillCompleted;

		public DocumentUserRepository(
			AppDbContext dbContext,
			ModelConverter mc,
			ExceptionBuilder exception,
			IOptions<BatchesConfig> batchesConfig,
			DocumentTagRepository documentTagRepository,
			IOptions<TotalsConfig> totalsConfig,
			IOptions<IdentifierScopeConfig> identifierScopeConfig,
			DocumentUserDenormalizationState denormalizationState,
			IOptions<SocialNameConfig> socialNameConfig) {

			this.searchSocialName = socialNameConfig.Value.Enabled;
			this.dbContext = dbContext;
			this.mc = mc;
			this.exception = exception;
			this.batchesConfig = batchesConfig;
			this.documentTagRepository = documentTagRepository;
			this.totalsConfig = totalsConfig;
			this.identifierScopeConfig = identifierScopeConfig.Value;
			this.denormalizationState = denormalizationState;
		}

		/// <summary>
		/// The ??= means only the first call awaits the denormalization state. Every later call on
		/// this instance returns the cached value, even if the backfill finishes in the meantime.
		/// </summary>
		private async Task<bool> useDenormalizedColumnsAsync() {
			return backfillCompleted ??= await denormalizationState.IsBackfillCompletedAsync(dbContext);
		}

		/// <summary>
		/// Both branches sort newest first. One sorts on the update date copied onto the
		/// DocumentUser row, the other joins Document for the same date.
		/// </summary>
		private static IOrderedQueryable<DocumentUser> orderByDocumentUpdateDate(IQueryable<DocumentUser> query, bool useDenormalizedColumns) {
			return useDenormalizedColumns
				? query.OrderByDescending(du => du.DocumentUpdateDateUtc)
				: query.OrderByDescending(du => du.Document.UpdateDateUtc);
		}

		/// <summary>
		/// Never returns null: a missing id becomes an API error carrying the id.
		/// </summary>
		public async Task<DocumentUser> SelectByIdAsync(Guid id) {
			var model = await dbContext.DocumentUsers.FirstOrDefaultAsync(du => du.Id == id);
			return model ?? throw exception.Api(ErrorCodes.DOCUMENT_USER_NOT_FOUND, new { id });
		}

		/// <summary>
		/// The subscription check is part of the match, so a user linked to the document under
		/// another subscription yields false.
		/// </summary>
		public async Task<bool> HasUserAsync(Guid subscriptionId, Guid documentId, Guid userId) {
			return await dbContext.DocumentUsers.AnyAsync(du => du.UserId == userId && du.DocumentId == documentId && du.Document.SubscriptionId == subscriptionId);
		}

		private IQueryable<DocumentUser> selectDocumentUsers(
			Guid userId,
			bool useDenormalizedColumns,
			bool? isConcluded = null,
			DocumentFilterStatus? status = null,
			AdvancedSearchParameters? advancedParameters = null,
			List<Guid>? filteredUserIds = null) {

			IQueryable<DocumentUser> query;
			// The raw SQL path needs all four conditions at once. filteredUserIds is null when
			// filterUserIdsAsync found no participant search, so callers that pass no ids always
			// take the plain user filter.
			if (advancedParameters != null &&
				advancedParameters.ParticipantQueryType.HasValue &&
				!string.IsNullOrEmpty(advancedParameters.ParticipantQ) &&
				filteredUserIds != null) {

				// An empty list means the participant search matched no user. The else branch
				// filters on Guid.Empty so the result stays a composable, empty query instead of
				// an exception or a null.
				if (filteredUserIds.Any()) {
					var parameterPrefix = "@rawSql_";
					// The user id and status codes are added to the same parameter list, so the
					// single FromSqlRaw call binds every placeholder used in the SQL text.
					var (fuiIds, fuiIdsParam) = filteredUserIds.ToSqlParameters();
					fuiIds.Add(new SqlParameter($"{parameterPrefix}userId", userId));

					string flowAuthConditions;
					string documentStatusClause = string.Empty;
					switch (advancedParameters.ParticipantSituation) {
						// Keeps documents where a matched user already acted. Either a flow action
						// assigned to them directly or by Signer_UserId is completed or refused,
						// or they appear in a sign or approver rule with a signature, approval or
						// refusal date set.
						case ParticipantSituation.ALREADY_DONE:
							fuiIds.Add(new SqlParameter($"{parameterPrefix}completedStatus", EnumEncoding.GetCode(ActionStatus.SIGNED_COMPLETED)));
							fuiIds.Add(new SqlParameter($"{parameterPrefix}refusedStatus", EnumEncoding.GetCode(ActionStatus.Refused)));
							flowAuthConditions = $@"(
							((fa.""Signer_UserId"" IN ({fuiIdsParam}) OR fa.""UserId"" IN ({fuiIdsParam})) AND fa.""StatusCode"" IN ({parameterPrefix}completedStatus, {parameterPrefix}refusedStatus)) OR
							(sru.""UserId"" IN ({fuiIdsParam}) AND (sru.""SignatureDateUtc"" IS NOT NULL OR sru.""RefusalDateUtc"" IS NOT NULL)) OR
							(aru.""UserId"" IN ({fuiIdsParam}) AND (aru.""ApprovalDateUtc"" IS NOT NULL OR aru.""RefusalDateUtc"" IS NOT NULL)))";
							break;
						// Keeps documents still waiting on a matched user. A flow action must be
						// in Created or Pending status and assigned to them, or they must sit in a
						// rule with no signature, approval or refusal date. The document itself
						// must also be in progress or paused.
						case ParticipantSituation.WAITING_ON:
							fuiIds.Add(new SqlParameter($"{parameterPrefix}pendingDocumentStatus", EnumEncoding.GetCode(DocumentStatus.IN_PROGRESS)));
							fuiIds.Add(new SqlParameter($"{parameterPrefix}pausedDocumentStatus", EnumEncoding.GetCode(DocumentStatus.PAUSED)));
							fuiIds.Add(new SqlParameter($"{parameterPrefix}createdStatus", EnumEncoding.GetCode(ActionStatus.Created)));
							fuiIds.Add(new SqlParameter($"{parameterPrefix}pendingStatus", EnumEncoding.GetCode(ActionStatus.Pending)));
							// The status check reads the copied DocumentStatusCode when the
							// backfill is complete; otherwise it probes the Documents table with
							// EXISTS.
							documentStatusClause = useDenormalizedColumns
								? $@"AND du.""DocumentStatusCode"" IN ({parameterPrefix}pendingDocumentStatus, {parameterPrefix}pausedDocumentStatus)"
								: $@"AND EXISTS (SELECT 1 FROM ""Documents"" AS d WHERE d.""Id"" = du.""DocumentId"" AND d.""StatusCode"" IN ({parameterPrefix}pendingDocumentStatus, {parameterPrefix}pausedDocumentStatus))";
							flowAuthConditions = $@"fa.""StatusCode"" IN ({parameterPrefix}createdStatus, {parameterPrefix}pendingStatus) AND (
							fa.""Signer_UserId"" IN ({fuiIdsParam}) OR fa.""UserId"" IN ({fuiIdsParam}) OR
							(sru.""UserId"" IN ({fuiIdsParam}) AND sru.""SignatureDateUtc"" IS NULL AND sru.""RefusalDateUtc"" IS NULL) OR
							(aru.""UserId"" IN ({fuiIdsParam}) AND aru.""ApprovalDateUtc"" IS NULL AND aru.""RefusalDateUtc"" IS NULL))";
							break;
						// Any other situation, including none, accepts any involvement of a
						// matched user in a flow action or its rules, whatever their state.
						default:
							flowAuthConditions = $@"(fa.""Signer_UserId"" IN ({fuiIdsParam}) OR fa.""UserId"" IN ({fuiIdsParam}) OR sru.""UserId"" IN ({fuiIdsParam}) OR aru.""UserId"" IN ({fuiIdsParam}))";
							break;
					}

					// Selects only the requesting user's rows; the matched users only decide which
					// documents qualify. The LEFT JOINs let an action with no rule users still
					// match on its own Signer_UserId or UserId columns.
					var selectDocumentUsersByFlowActionsSql = $@"
						SELECT du.*
						FROM ""DocumentUsers"" AS du
						WHERE du.""UserId"" = {parameterPrefix}userId {documentStatusClause} AND EXISTS (
							SELECT 1
							FROM ""FlowActions"" AS fa
							LEFT JOIN ""SignRuleUsers"" AS sru ON sru.""SignRuleId"" = fa.""Id""
							LEFT JOIN ""ApproverRuleUsers"" AS aru ON aru.""ApproverRuleId"" = fa.""Id""
							WHERE fa.""DocumentId"" = du.""DocumentId"" AND
							{flowAuthConditions}
						)
					";
					// The raw query stays composable, so WithFilter and the callers' Where,
					// Include, ordering and paging are added on top of it in SQL.
					query = dbContext.DocumentUsers.FromSqlRaw(selectDocumentUsersByFlowActionsSql, fuiIds.ToArray());
				} else {
					query = dbContext.DocumentUsers.Where(du => du.Id == Guid.Empty);
				}
			} else {
				query = dbContext.DocumentUsers
					.Where(du => du.UserId == userId);
			}

			// Applies the concluded flag, status and advanced filters to whichever base query was
			// built.
			query = query.WithFilter(dbContext, isConcluded, status, advancedParameters, useDenormalizedColumns, searchSocialName);

			return query;
		}

		/// <summary>
		/// The user's rows under a list's parameters: its concluded flag, status and search, then the
		/// list's own narrowing (pending for the user, organization, folder, submitter, type).
		/// </summary>
		private IQueryable<DocumentUser> selectDocumentUsers(Guid userId, bool useDenormalizedColumns, DocumentListParameters searchParams, List<Guid>? filteredUserIds = null) {
			// The list parameters double as the advanced parameters, so the participant search
			// fields they carry choose the raw SQL path.
			var query = selectDocumentUsers(userId, useDenormalizedColumns, searchParams.IsConcluded, searchParams.Status, searchParams, filteredUserIds);
			if (searchParams.PendingForMe == true)
				query = query.Where(du => du.IsPending);
			if (searchParams.OrganizationId.HasValue)
				query = query.Where(du => du.Document.SubscriptionId == searchParams.OrganizationId.Value);
			if (searchParams.FolderId.HasValue)
				query = query.Where(du => du.Document.FolderId == searchParams.FolderId.Value);
			if (searchParams.SubmittedById.HasValue)
				query = query.Where(du => du.Document.CreatedById == searchParams.SubmittedById.Value);
			// When filtering by type is requested but DocumentType is unset, typeCode is null and
			// only documents with no type code are kept.
			if (searchParams.FilterByDocumentType) {
				var typeCode = searchParams.DocumentType.HasValue ? EnumEncoding.GetCode(searchParams.DocumentType.Value) : null;
				query = query.Where(du => du.Document.TypeCode == typeCode);
			}
			return query;
		}

		/// <summary>
		/// Returns tracked entities with Document, Signer and SignRule loaded. The page is whatever
		/// Offset and Limit are set on searchParams when it is called.
		/// </summary>
		private async Task<List<DocumentUser>> selectPaginatedByDocumentListParamsAsync(Guid userId, DocumentListParameters searchParams) {

			var filteredUserIds = await filterUserIdsAsync(searchParams);

			var useDenormalizedColumns = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalizedColumns, searchParams, filteredUserIds)
				.Include(du => du.Document)
				.Include(du => du.Signer)
				.Include(du => du.SignRule);

			var documentUsers = await orderByDocumentUpdateDate(query, useDenormalizedColumns)
				.Skip(searchParams.Offset)
				.Take(searchParams.Limit)
				.ToListAsync();

			return documentUsers;
		}

		/// <summary>
		/// Overwrites Offset and Limit on the caller's searchParams and pages until a page is empty
		/// or short, or n is reached. For example, with n = 250 and a batch maximum of 100, three
		/// full pages can return 300 rows.
		/// </summary>
		public async Task<List<DocumentUser>> SelectTopNByDocumentListParamsAsync(int n, Guid userId, DocumentListParameters searchParams) {
			searchParams.Offset = 0;
			searchParams.Limit = Math.Min(n, batchesConfig.Value.MaxItemsRetrievedFromDatabase);
			var documentUsers = new List<DocumentUser>();
			List<DocumentUser> items;
			do {
				items = await selectPaginatedByDocumentListParamsAsync(userId, searchParams);
				documentUsers.AddRange(items);
				searchParams.Offset += items.Count;
			} while (items.Count > 0 && items.Count == searchParams.Limit && documentUsers.Count < n);
			return documentUsers;
		}

		/// <summary>
		/// Returns slim, untracked copies for display together with a count.
		/// </summary>
		public async Task<(List<DocumentUser> documents, int total)> SelectRecentPendingByUserAsync(Guid userId, DocumentRecentPendingParameters searchParams, int n = 10) {
			// Caps the page size, so n = 500 fetches at most 100 rows.
			n = Math.Min(n, 100);

			var useDenormalizedColumns = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalizedColumns, searchParams.ToDocumentListParam());
			// The Select builds new DocumentUser and Document objects holding only the listed
			// columns; any other property on the results keeps its default value.
			var documentUsers = await orderByDocumentUpdateDate(
					query.Include(du => du.Document)
					.Include(du => du.Document.Subscription)
					.Include(du => du.Document.Folder), useDenormalizedColumns)
					.Take(n)
					.AsNoTracking()
					.Select(du => new DocumentUser {
						SignerId = du.SignerId,
						ApproverId = du.ApproverId,
						SignRuleId = du.SignRuleId,
						DocumentId = du.DocumentId,
						Document = new Document {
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

			// The count runs on the filtered query before includes, ordering and Take, so it
			// reflects every matching row rather than only the fetched page.
			var total = await query.TresholdCountDocumentUserAsync(100, n, 0, documentUsers.Count);

			return (documentUsers, total);
		}

		/// <summary>
		/// Two counts of not-concluded, pending documents: all of them, then only the rows flagged
		/// as pending for this user.
		/// </summary>
		public async Task<DocumentRecentCountResponse> CountRecentPendingByUserAsync(Guid userId) {
			var useDenormalized = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalized, new DocumentListParameters() { IsConcluded = false, Status = DocumentFilterStatus.Pending });
			var totalPending = await query.TresholdCountDocumentUserAsync(100, 100, 0, 100);

			query = selectDocumentUsers(userId, useDenormalized, new DocumentListParameters() { IsConcluded = false, Status = DocumentFilterStatus.Pending, PendingForMe = true });
			var totalPendingForMe = await query.TresholdCountDocumentUserAsync(100, 100, 0, 100);

			return new() {
				TotalPending = totalPending,
				TotalPendingForMe = totalPendingForMe
			};
		}

		/// <summary>
		/// Returns null when there is no participant search, an empty list for an unrecognized
		/// query type (which later forces an empty result), and otherwise the ids of every matching
		/// user. AsExpandableEFCore lets LinqKit inline the predicate expressions built by
		/// UserPredicates so EF Core can translate them.
		/// </summary>
		private async Task<List<Guid>?> filterUserIdsAsync(AdvancedSearchParameters searchParams) {
			if (searchParams.ParticipantQueryType.HasValue && !string.IsNullOrEmpty(searchParams.ParticipantQ)) {
				IQueryable<User> queryable = dbContext.Users.AsQueryable();

				switch (searchParams.ParticipantQueryType) {
					case ParticipantQueryTypes.Name:
						queryable = queryable.AsExpandableEFCore()
							.Where(UserPredicates.NameMatcher(searchParams.ParticipantQ, searchSocialName));
						break;
					case ParticipantQueryTypes.Email:
						queryable = queryable.AsExpandableEFCore()
							.Where(UserPredicates.EmailMatcher(searchParams.ParticipantQ));
						break;
					case ParticipantQueryTypes.IDENTIFIERS:
						queryable = queryable.AsExpandableEFCore()
							.Where(UserPredicates.IdentifierMatcher(searchParams.ParticipantQ, identifierScopeConfig));
						break;
					case ParticipantQueryTypes.Phone:
						queryable = queryable.AsExpandableEFCore()
							.Where(UserPredicates.PhoneMatcher(searchParams.ParticipantQ));
						break;
					default:
						return new();
				}

				return await queryable.Select(u => u.Id).ToListAsync();
			}
			return null;
		}

		/// <summary>
		/// The order of steps matters. Participant ids are resolved first, then one projected page
		/// is loaded, and only then are tags and folder accesses fetched for the page's documents,
		/// before the list models are built.
		/// </summary>
		public async Task<PaginatedSearchResponse<DocumentListModel>> SelectPaginatedByUserAsync(DocumentListParameters searchParams, Guid userId, ClaimsPrincipal claims) {

			var filteredUserIds = await filterUserIdsAsync(searchParams);

			var useDenormalizedColumns = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalizedColumns, searchParams, filteredUserIds);

			var items = await selectFieldsWithSearchParams(query, searchParams, useDenormalizedColumns).ToListAsync();

			// Tags for the whole page come in one call keyed by document id; a document without an
			// entry gets null tags.
			var tagsDictionary = await documentTagRepository.SelectByDocumentIdsAsync(items.ConvertAll(i => i.DocumentId));
			// Must run after the page is loaded, because it fills in FolderAccesses on the folder
			// objects that ToListModel receives.
			await loadUserFolderAccessesOfPausedDocumentsAsync(items, userId);

			var models = items.Select(i => mc.ToListModel(
				i, userId,
				tagsDictionary.TryGetValue(i.DocumentId, out var tags) ? tags : null,
				claims));

			// The threshold and the hide flag for the total come from TotalsConfig, and the page's
			// item count is passed along with them.
			var count = await query.TresholdCountDocumentUserAsync(totalsConfig.Value.HideDocumentPaginationTotalTreshold, searchParams, items.Count, totalsConfig.Value.HideDocumentPaginationTotal);
			return new PaginatedSearchResponse<DocumentListModel>(models, count);
		}

		/// <summary>
		/// Orders, pages and then projects untracked copies. The projection is why
		/// loadUserFolderAccessesOfPausedDocumentsAsync has to attach folder accesses separately.
		/// </summary>
		private static IQueryable<DocumentUser> selectFieldsWithSearchParams(IQueryable<DocumentUser> query, PaginatedSearchParams searchParams, bool useDenormalizedColumns) {
			return orderByDocumentUpdateDate(
				query.Include(du => du.Document)
				.Include(du => du.Document.Folder)
				.Include(du => du.Document.Subscription), useDenormalizedColumns)
				.Skip(searchParams.Offset)
				.Take(searchParams.Limit)
				.AsNoTracking()
				.Select(du => new DocumentUser() {
					SignerId = du.SignerId,
					ApproverId = du.ApproverId,
					SignRuleId = du.SignRuleId,
					ApproverRuleId = du.ApproverRuleId,
					IsPending = du.IsPending,
					DocumentId = du.DocumentId,
					Document = new Document {
						Id = du.Document.Id,
						Name = du.Document.Name,
						TypeCode = du.Document.TypeCode,
						CreationDateUtc = du.Document.CreationDateUtc,
						UpdateDateUtc = du.Document.UpdateDateUtc,
						SubscriptionId = du.Document.SubscriptionId,
						Subscription = Subscription.FromQuery(du.Document.SubscriptionId, du.Document.Subscription.Name, du.Document.Subscription.OwnerId),
						FolderId = du.Document.FolderId,
						Folder = Folder.FromQuery(du.Document.FolderId, du.Document.Folder.Name, du.Document.Folder.ParentFolderId),
						StatusCode = du.Document.StatusCode,
						CreatedById = du.Document.CreatedById,
					}
				});
		}

		/// <summary>
		/// Attaches only this user's access rows to the folders of paused documents on the page,
		/// using one query for all of them.
		/// </summary>
		private async Task loadUserFolderAccessesOfPausedDocumentsAsync(List<DocumentUser> items, Guid userId) {

			var pausedFolders = items
				.Where(i => i.Document.IsPaused && i.Document.Folder != null)
				.Select(i => i.Document.Folder).ToList();

			// With no paused document in a folder, the database query is skipped.
			if (pausedFolders.Count == 0)
				return;

			// Distinct ids keep the IN list short. The loop below still assigns to every folder
			// object, since each projected row carries its own Folder instance even when rows
			// share a folder id.
			var folderIds = pausedFolders
				.Select(f => f.Id)
				.Distinct()
				.ToList();

			var folderAccesses = await dbContext.FolderAccesses
				.AsNoTracking()
				.Where(fa => folderIds.Contains(fa.FolderId) && fa.AgentId == userId)
				.ToListAsync();

			foreach (var folder in pausedFolders) {
				folder.FolderAccesses = folderAccesses.Where(fa => fa.FolderId == folder.Id).ToList();
			}
		}

		/// <summary>
		/// Recent list: it applies no concluded or status filter and supports only a name substring
		/// search.
		/// </summary>
		public async Task<PaginatedSearchResponse<DocumentListModel>> SelectRecentPaginatedByUserAsync(Guid userId, PaginatedSearchParams searchParams, ClaimsPrincipal claims) {

			var useDenormalizedColumns = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalizedColumns);

			if (!string.IsNullOrEmpty(searchParams.Q)) {
				query = query.Where(d => d.Document.Name.Contains(searchParams.Q));
			}

			var items = await selectFieldsWithSearchParams(query, searchParams, useDenormalizedColumns).ToListAsync();

			var count = await query.TresholdCountDocumentUserAsync(100, searchParams, items.Count);

			await loadUserFolderAccessesOfPausedDocumentsAsync(items, userId);

			var models = items.Select(i => mc.ToListModel(i, userId, claims: claims));
			return new PaginatedSearchResponse<DocumentListModel>(models, count);
		}

		/// <summary>
		/// Returns tracked, fully loaded rows for just the given documents, newest update first.
		/// </summary>
		public async Task<List<DocumentUser>> SelectByDocumentIdsAsync(Guid userId, IEnumerable<Guid> documentIds) {
			var useDenormalizedColumns = await useDenormalizedColumnsAsync();
			var query = selectDocumentUsers(userId, useDenormalizedColumns)
				.Include(du => du.Document)
				.Include(du => du.Document.Folder)
				.Include(du => du.Document.Subscription)
				.Where(du => documentIds.Contains(du.DocumentId));
			return await orderByDocumentUpdateDate(query, useDenormalizedColumns)
				.ToListAsync();
		}

		/// <summary>
		/// Passes true for the denormalized switch rather than reading the backfill flag, and
		/// returns only document ids in no particular order.
		/// </summary>
		public async Task<List<Guid>> SelectByDocumentIdsSimpleAsync(Guid userId, IEnumerable<Guid> documentIds) {
			var query = selectDocumentUsers(userId, true)
				.Where(d => documentIds.Contains(d.DocumentId));
			return await query.Select(du => du.DocumentId).ToListAsync();
		}
	}

}
