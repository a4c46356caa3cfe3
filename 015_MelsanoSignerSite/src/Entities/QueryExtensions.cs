/*
 * Decides how a paginated search reports its total. A full count runs only when the caller asks to
 * show the total or when the query holds at most a threshold of rows. Otherwise the total is
 * estimated from the page just read. The DocumentUser and PaginatedSearchParams overloads only
 * forward to the general version.
 */
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Entities
{
    public static class QueryExtensions
    {
        public static async Task<bool> EqualOrLessThanAsync<T>(this IQueryable<T> query, int treshold)
        {
            // The constant key gives the query an ordering before Skip without changing its rows.
            // AnyAsync then tells whether any row lies past the threshold: a threshold of 1000
            // with 1000 rows gives false, so the method returns true.
            var moreThan = await query.OrderBy(_ => 0).Skip(treshold).AnyAsync();
            return !moreThan;
        }

        public static Task<int> TresholdCountAsync<T>(this IQueryable<T> query, int treshold, PaginatedSearchParams searchParams, int itemsCount, bool hidePaginationTotal = true)
        {
            return query.TresholdCountAsync(treshold, searchParams.Limit, searchParams.Offset, itemsCount, hidePaginationTotal);
        }

        public static async Task<int> TresholdCountAsync<T>(this IQueryable<T> query, int treshold, int limit, int offset, int itemsCount, bool hidePaginationTotal = true)
        {
            bool serverFindsCount = false;
            if (!hidePaginationTotal)
                serverFindsCount = true;

            if (!serverFindsCount)
                serverFindsCount = await query.EqualOrLessThanAsync(treshold);

            int count = 0;
            if (!serverFindsCount)
            {
                // Estimated total: a full page (itemsCount equal to limit) gives -1 for unknown. A
                // short page means the end was reached, so offset 40 plus 7 items gives 47.
                count = itemsCount == limit ? - 1 : offset + itemsCount;
            }
            else
            {
                // search in db
                count = await query.CountAsync();
            }

            return count;
        }

        public static Task<int> TresholdCountDocumentUserAsync(this IQueryable<DocumentUser> query, int treshold, PaginatedSearchParams searchParams, int itemsCount, bool hidePaginationTotal = true)
        {
            return query.TresholdCountDocumentUserAsync(treshold, searchParams.Limit, searchParams.Offset, itemsCount, hidePaginationTotal);
        }

        public static Task<int> TresholdCountDocumentUserAsync(this IQueryable<DocumentUser> query, int treshold, int limit, int offset, int itemsCount, bool hidePaginationTotal = true)
        {
            return query.TresholdCountAsync(treshold, limit, offset, itemsCount, hidePaginationTotal);
        }
    }
}
