using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Extensions to <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class EnumerableExtensions
    {
        #region EF EXTENSIONS FOR PAGINATION

        /// <summary>
        /// Sorts the the queryable DESC if the order is DESC or ASC if its ASC.
        /// </summary>
        /// <param name="source">The queryable.</param>
        /// <param name="keySelector">The key selector.</param>
        /// <param name="paginationOrders">The pagination orders.</param>
        public static IOrderedQueryable<T> OrderByDirection<T, TKey>(this IQueryable<T> source, Expression<Func<T, TKey>> keySelector, PaginationOrders paginationOrders)
        {
            // Any value other than Desc, including undefined enum values, sorts ascending.
            return paginationOrders switch
            {
                PaginationOrders.Desc => source.OrderByDescending(keySelector),
                _ => source.OrderBy(keySelector),
            };
        }

        /// <summary>
        /// Dynamic expression builder for the operator greater or equal
        /// </summary>
        /// <typeparam name="Tfrom">The type of the model to be queried.</typeparam>
        /// <typeparam name="T">The type of the value to be filtered. Example: string, DateTime, int.</typeparam>
        /// <param name="expr">Expression of the field to be queried from Tfrom model.</param>
        /// <param name="value">Value to be filtered.</param>
        /// <returns>A expression for the query. Example: Expression<Func<ClientData, bool>>.</returns>
        public static Expression<Func<Tfrom, bool>> BuildGreaterEqual<Tfrom, T>(
            Expression<Func<Tfrom, T>> expr,
            T value)
        {
            // Builds a "field >= constant" lambda that reuses the selector's parameter, so EF Core
            // can translate it to SQL. The value is embedded as a constant, not a parameter.
            var eq = Expression.GreaterThanOrEqual(expr.Body, Expression.Constant(value));
            return Expression.Lambda<Func<Tfrom, bool>>(eq, expr.Parameters);
        }

        /// <summary>
        /// Dynamic expression builder for the operator less or equal
        /// </summary>
        /// <typeparam name="Tfrom">The type of the model to be queried.</typeparam>
        /// <typeparam name="T">The type of the value to be filtered. Example: string, DateTime, int.</typeparam>
        /// <param name="expr">Expression of the field to be queried from Tfrom model.</param>
        /// <param name="value">Value to be filtered.</param>
        /// <returns>A expression for the query. Example: Expression<Func<ClientData, bool>>.</returns>
        public static Expression<Func<Tfrom, bool>> BuildLessEqual<Tfrom, T>(
            Expression<Func<Tfrom, T>> expr,
            T value)
        {
            var eq = Expression.LessThanOrEqual(expr.Body, Expression.Constant(value));
            return Expression.Lambda<Func<Tfrom, bool>>(eq, expr.Parameters);
        }

        /// <summary>
        /// Prepares the query from the search parameters by date.
        /// </summary>
        /// <param name="query">The query / queryable.</param>
        /// <param name="dateKeySelector">The date key selector.</param>
        /// <param name="searchParams">The search parameters,</param>
        public static IQueryable<T> PaginateAndOrderByDate<T>(this IQueryable<T> query, Expression<Func<T, DateTime>> dateKeySelector, PaginatedSearchByDateParams searchParams)
        {
            // Ordering is applied before filtering. EF composes both into one SQL query, so the
            // order of calls does not change the result.
            query = OrderByDirection(query, dateKeySelector, searchParams.Order);

            // Apply cursors
            var startIfAsc = searchParams.Order == PaginationOrders.Asc ? searchParams.DateCursor : null;
            // The cursor limits only the side the sort is moving toward. Ascending uses it as a
            // lower bound and descending as an upper bound.
            var endIfDesc = searchParams.Order == PaginationOrders.Desc ? searchParams.DateCursor : null;

            // The tighter bound wins. Example: ascending with cursor 10:00 and StartDate 12:00
            // starts at 12:00. With cursor 14:00 it starts at 14:00.
            if (searchParams.StartDate is not null && (startIfAsc is null || startIfAsc < searchParams.StartDate))
                startIfAsc = searchParams.StartDate;

            // Likewise, the earlier of the cursor and EndDate is the upper bound when sorting
            // descending.
            if (searchParams.EndDate is not null && (endIfDesc is null || endIfDesc > searchParams.EndDate))
                endIfDesc = searchParams.EndDate;

            if (startIfAsc.HasValue)
            {
                // Bounds are inclusive. The cursor item is the extra row returned by the previous
                // page, so it reappears as the first row of the next page. Comparison uses the UTC
                // DateTime, so the stored column is assumed to hold UTC.
                query = query.Where(BuildGreaterEqual(dateKeySelector, startIfAsc.Value.UtcDateTime));
            }

            if (endIfDesc.HasValue)
            {
                query = query.Where(BuildLessEqual(dateKeySelector, endIfDesc.Value.UtcDateTime));
            }

            // Apply limits
            return query.Take(searchParams.Limit + 1);
        }

        /// <summary>
        /// Limits the Queryable by Key / Cursor.
        /// </summary>
        /// <param name="query">The query / queryable.</param>
        /// <param name="keySelector">The key / cursor selector.</param>
        /// <param name="searchParams">The search parameters.</param>
        public static IQueryable<T> PaginateAndOrderByKey<T, TCursor>(this IQueryable<T> query, Expression<Func<T, TCursor>> keySelector, PaginatedListByCursorParams<TCursor> searchParams) where TCursor : struct
        {
            // With no cursor, the first page starts at the beginning of the chosen order. The
            // bound is inclusive, for the same reason as in the date version.
            if (searchParams.Cursor.HasValue)
            {
                var cursor = searchParams.Cursor.Value;
                query = query.Where(searchParams.Order == PaginationOrders.Asc ? 
                    BuildGreaterEqual(keySelector, cursor) :
                    BuildLessEqual(keySelector, cursor));
            }

            // One row beyond Limit is fetched below, only to detect whether another page exists.
            query = OrderByDirection(query, keySelector, searchParams.Order);

            // Apply limits
            return query.Take(searchParams.Limit + 1);
        }

        /// <summary>
        /// Converts the query to a <see cref="PaginatedSearchResponse{T}"/> to be returned to the SPA.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <typeparam name="TDto">The type of the dto.</typeparam>
        /// <param name="query">The query.</param>
        /// <param name="dateTimeSelector">The date time selector.</param>
        /// <param name="dtoSelector">The dto selector.</param>
        /// <param name="dateTimeOffsetSelector">The date time offset selector.</param>
        /// <param name="searchParams">The search parameters.</param>
        public static async Task<PaginatedSearchResponse<TDto>> ToDtoPaginatedSearchResponseByDateAsync<TEntity, TDto>(
            this IQueryable<TEntity> query, 
            Expression<Func<TEntity, DateTime>> dateTimeSelector, 
            Expression<Func<TEntity, TDto>> dtoSelector, 
            Func<TDto, DateTimeOffset> dateTimeOffsetSelector, 
            PaginatedSearchByDateParams searchParams)
        {
            var list = await PaginateAndOrderByDate(query, dateTimeSelector, searchParams).Select(dtoSelector).ToListAsync();
            
            // The cursor is written as a round-trip "o" string so it parses back to the same
            // instant, offset included.
            return new PaginatedSearchResponse<TDto>(list, getNextCursor(list, dto=>dateTimeOffsetSelector(dto).ToString("o"), searchParams.Limit));
        }

        /// <summary>
        /// Converts the query to a <see cref="PaginatedSearchResponse{T}" /> to be returned to the SPA. Used by querires sorted by key / cursor.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <typeparam name="TDto">The type of the dto.</typeparam>
        /// <typeparam name="TCursor">The type of the cursor.</typeparam>
        /// <param name="query">The query.</param>
        /// <param name="keySelector">The key selector.</param>
        /// <param name="dtoSelector">The dto selector.</param>
        /// <param name="dtoKeySelector">The dto key selector.</param>
        /// <param name="listParams">The paginated list by cursor parameters.</param>
        /// <returns></returns>
        public static async Task<PaginatedSearchResponse<TDto>> ToDtoPaginatedListByCursorAsync<TEntity, TDto, TCursor>(
            this IQueryable<TEntity> query, 
            Expression<Func<TEntity, TCursor>> keySelector, 
            Expression<Func<TEntity, TDto>> dtoSelector, 
            Func<TDto, TCursor> dtoKeySelector,
            PaginatedListByCursorParams<TCursor> listParams) where TCursor : struct
        {
            var list = await PaginateAndOrderByKey(query, keySelector, listParams).Select(dtoSelector).ToListAsync();

            // The key cursor is formatted with ToString(), so TCursor must parse back from that
            // text when the next request arrives.
            return new PaginatedSearchResponse<TDto>(list, getNextCursor(list, dto => dtoKeySelector(dto).ToString(), listParams.Limit));
        }

        /// <summary>
        /// The extra (Limit+1)-th row proves that more rows exist. It is removed from the page and
        /// its key becomes the next cursor. Example: Limit 20 and 21 rows returns 20 rows with row
        /// 21 as the cursor. With 20 rows or fewer, the cursor is null. The list passed in is
        /// modified.
        /// </summary>
        private static string getNextCursor<T>(List<T> list, Func<T, string> cursorSelector, int limit)
        {
            string nextCursor = null;

            if (list.Count >= limit + 1)
            {
                var nextItem = list.Last();
                nextCursor = cursorSelector(nextItem);
                // Remove drops the first element equal to the last item. If an earlier element
                // compares equal, that earlier one is removed instead.
                list.Remove(nextItem);
            }

            return nextCursor;
        }
        #endregion
    }
}
