/*
 * Builds event queries tied to documents. A paginated search keeps events whose entity id belongs
 * to recently updated documents with a matching name. A date-range listing hands off to private
 * helpers depending on whether a search term is given. A query builder returns one document's
 * events with the agent loaded. Every method first narrows by subscription when one is supplied.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Melsano.Spa.Api.Events;
using System.Linq.Expressions;

namespace Melsano.Signer.Site.Business.Repositories
{
    public partial class EventRepository
    {

        public async Task<PaginatedSearchResponse<EventModel<EventTypes, EntityTypes>>> SelectByDocumentNameAsync(PaginatedSearchParams parameters, Guid? subscriptionId)
        {
            var query = dbContext.Events.AsQueryable();
            if (subscriptionId.HasValue)
            {
                query = query.Where(e => e.SubscriptionId == subscriptionId.Value);
            }

            if (!string.IsNullOrEmpty(parameters.Q))
            {
                var docQuery = dbContext.Documents.IgnoreQueryFilters();
                if (subscriptionId.HasValue)
                {
                    docQuery = docQuery.Where(d => d.SubscriptionId == subscriptionId.Value);
                }
                // Global query filters on documents are bypassed, so documents they would hide
                // still match by name. Only the 50 most recently updated matches are kept, so
                // events of older matching documents drop out.
                var documentIds = await docQuery
                    .Where(d => d.Name.Contains(parameters.Q))
                    .OrderByDescending(d => d.UpdateDateUtc)
                    .Take(50)
                    .Select(d => d.Id)
                    .ToListAsync();
                // If no document matches, the id list is empty and no events are returned.
                query = query.Where(a => documentIds.Contains(a.EntityId));
            }

            // Sorting by Id before Skip/Take keeps pages stable; any order other than Ascending
            // sorts descending.
            if (parameters.Order == PaginationOrders.Ascending)
            {
                query = query.OrderBy(e => e.Id);
            }
            else
            {
                query = query.OrderByDescending(e => e.Id);
            }

            var items = await query.Skip(parameters.Offset).Take(parameters.Limit).ToListAsync();
            // The total comes from the same filtered query, with the configured threshold, the
            // hide flag, the parameters and this page's item count passed to TresholdCountAsync.
            var total = await query.TresholdCountAsync(totalsConfig.Value.HideEventPaginationTotalTreshold, parameters, items.Count, totalsConfig.Value.HideEventPaginationTotal);

            // Select is deferred, so ToModelEvent runs each time the collection is enumerated.
            var collection = items.Select(i =>
            {
                return modelConverter.ToModelEvent(i);
            });

            return new PaginatedSearchResponse<EventModel<EventTypes, EntityTypes>>(collection, total);
        }

        public async Task<IEnumerable<EventDto>> SelectEventsWithFiltersAsync(
            DateTime startDateUtc,
            DateTime endDateUtc,
            string? searchTerm = null,
            Guid? subscriptionId = null)
        {
            var query = dbContext.Events.AsQueryable();
            
            if (subscriptionId.HasValue)
            {
                query = query.Where(e => e.SubscriptionId == subscriptionId.Value);
            }
            
            // A non-empty term picks the helper that filters by both term and date range.
            if (!string.IsNullOrEmpty(searchTerm))
            {
                return await searchEventsByTermAndDateRangeAsync(query, searchTerm, startDateUtc, endDateUtc);
            }
            
            return await searchEventsByDateRangeAsync(query, startDateUtc, endDateUtc);
        }

        public IIncludableQueryable<Event<Subscription, Agent, SubscriptionAccess, EventTypes, EntityTypes, Roles, RootRoles>, Agent> GetQueryByDocument(Guid documentId, int? eventId = null)
        {
            // Both the encoded entity type code and the document id must match; an eventId narrows
            // this to a single event.
            string documentCode = EnumEncoding.GetCode(EntityTypes.Document);
            var query = dbContext.Events.AsQueryable();
            if (eventId.HasValue)
            {
                query = query.Where(e => e.Id == eventId.Value);
            }
            return query.Where(e => e.EntityTypeCode == documentCode && e.EntityId == documentId).Include(e => e.Agent);
        }

    }
}
