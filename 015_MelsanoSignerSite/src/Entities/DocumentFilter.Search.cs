/*
 * Narrows document and participant-row queries for the document list. WithSearchFilter applies to
 * documents the text search chosen by QueryType, plus an optional participant match. WithFilter
 * reuses that search as a subquery over DocumentUser rows and adds a status filter, and WithStatus
 * filters documents by status alone. statusCodes turns each status filter into the set of stored
 * status codes the queries compare against.
 */
using LinqKit;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities.Predicates;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// The search and status filters WithFilter applies, written from WithFilter and the piece's
    /// DocumentUser filter.
    /// </summary>
    public static partial class DocumentFilter
    {
        internal static IQueryable<Document> WithSearchFilter(this IQueryable<Document> q, AppDbContext dbContext, AdvancedSearchParameters advancedParameters, IdentifierScopeConfig identifierScopeConfig, bool searchSocialName)
        {
            // With no parameters the query comes back unchanged.
            if (advancedParameters == null)
                return q;

            var text = advancedParameters.Q;
            // The Tag search runs even when Q is empty, since it reads the Tags string rather than
            // the text.
            if (!string.IsNullOrEmpty(text) || advancedParameters.QueryType == DocumentQueryTypes.Tag)
            {
                switch (advancedParameters.QueryType)
                {
                    case DocumentQueryTypes.Key:
                        q = q.Where(d => d.Key == text);
                        break;
                    case DocumentQueryTypes.Id:
                    // Both id query types compare against the same Id column.
                    case DocumentQueryTypes.ImmutableId:
                        Guid.TryParse(text, out var id);
                        q = q.Where(d => d.Id == id);
                        break;
                    case DocumentQueryTypes.CreatorName:
                        q = q.Where(d => d.CreatedBy.Name.Contains(text));
                        break;
                    case DocumentQueryTypes.Tag:
                        // A null Tags string is passed on as empty, leaving that case to
                        // FilterTags.
                        q = q.FilterTags(dbContext, advancedParameters.Tags ?? string.Empty);
                        break;
                    default:
                        // Name is the fallback for any other query type, so an unlisted type
                        // searches by document name.
                        q = q.Where(d => d.Name.Contains(text));
                        break;
                }
            }

            var participant = advancedParameters.ParticipantQ;
            if (!string.IsNullOrEmpty(participant))
            {
                // Any participant query type not listed falls back to NameMatcher, which receives
                // searchSocialName.
                var matcher = advancedParameters.ParticipantQueryType switch
                {
                    ParticipantQueryTypes.Email => UserPredicates.EmailMatcher(participant),
                    ParticipantQueryTypes.Phone => UserPredicates.PhoneMatcher(participant),
                    ParticipantQueryTypes.Identifier => UserPredicates.IdentifierMatcher(participant, identifierScopeConfig),
                    _ => UserPredicates.NameMatcher(participant, searchSocialName),
                };
                // The matcher is an expression invoked inside the query, and AsExpandable lets
                // LinqKit inline it so EF Core can translate the call. A document passes when any
                // of its participant rows has a matching user.
                q = q.Where(d => d.DocumentUsers.Any(du => matcher.Invoke(du.User))).AsExpandable();
            }
            return q;
        }

        /// <summary>
        /// The participant-row form of WithFilter: the document search of the list (a participant
        /// search is made by the caller, on the users it matched) and the status, read from the row's
        /// own copy of the document status once the denormalization backfill is complete. With
        /// neither a concluded flag nor a status, no status filter applies.
        /// </summary>
        public static IQueryable<DocumentUser> WithFilter(this IQueryable<DocumentUser> q, AppDbContext dbContext, bool? isConcluded, DocumentFilterStatus? status, AdvancedSearchParameters advancedParameters, bool useDenormalizedColumns, bool searchSocialName = false)
        {
            if (advancedParameters != null && (!string.IsNullOrEmpty(advancedParameters.Q) || advancedParameters.QueryType == DocumentQueryTypes.Tag))
            {
                // Copies only the text, query type and tags, so participant criteria never reach
                // the document subquery. That is why no identifier scope config is passed below.
                var documentSearch = new AdvancedSearchParameters { Q = advancedParameters.Q, QueryType = advancedParameters.QueryType, Tags = advancedParameters.Tags };
                var documents = dbContext.Documents.WithSearchFilter(dbContext, documentSearch, null, searchSocialName);
                // The filtered documents stay a subquery: a row is kept when its document is among
                // them.
                q = q.Where(du => documents.Any(d => d.Id == du.DocumentId));
            }

            if (isConcluded == null && status == null)
                return q;
            // An explicit status wins over isConcluded. With status null, isConcluded false picks
            // Pending and true picks Concluded.
            var codes = statusCodes(status ?? (isConcluded.GetValueOrDefault() ? DocumentFilterStatus.Concluded : DocumentFilterStatus.Pending));
            // The denormalized path reads the row's own DocumentStatusCode and avoids joining
            // Document. The other path reads the status through the navigation.
            return useDenormalizedColumns
                ? q.Where(du => codes.Contains(du.DocumentStatusCode))
                : q.Where(du => codes.Contains(du.Document.StatusCode));
        }

        /// <summary>
        /// Document-level status filter for callers that already hold a document query, using the
        /// same code sets as WithFilter.
        /// </summary>
        internal static IQueryable<Document> WithStatus(this IQueryable<Document> q, DocumentFilterStatus status)
        {
            var codes = statusCodes(status);
            return q.Where(d => codes.Contains(d.StatusCode));
        }

        /// <summary>
        /// Maps each filter to the stored codes it accepts, encoded with EnumEncoding, and the
        /// returned array becomes a membership test in the query. Concluded also accepts Completed,
        /// and CanceledOrExpired accepts both states. PendingOrRefused and Attention share one set,
        /// and any unlisted filter acts as Pending.
        /// </summary>
        private static string[] statusCodes(DocumentFilterStatus status)
        {
            return status switch
            {
                DocumentFilterStatus.Pending => PendingStatusCodes,
                DocumentFilterStatus.PendingExcludingPaused => PendingExcludingPausedStatusCodes,
                DocumentFilterStatus.PendingOrRefused or DocumentFilterStatus.Attention => PendingOrRefusedStatusCodes,
                DocumentFilterStatus.Concluded => [EnumEncoding.GetCode(DocumentStatus.Concluded), EnumEncoding.GetCode(DocumentStatus.Completed)],
                DocumentFilterStatus.CanceledOrExpired => [EnumEncoding.GetCode(DocumentStatus.Canceled), EnumEncoding.GetCode(DocumentStatus.Expired)],
                DocumentFilterStatus.Refused => [EnumEncoding.GetCode(DocumentStatus.Refused)],
                DocumentFilterStatus.Canceled => [EnumEncoding.GetCode(DocumentStatus.Canceled)],
                DocumentFilterStatus.Expired => [EnumEncoding.GetCode(DocumentStatus.Expired)],
                DocumentFilterStatus.Paused => [EnumEncoding.GetCode(DocumentStatus.Paused)],
                _ => PendingStatusCodes,
            };
        }
    }
}
