using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Helpers that bound or estimate result counts for paginated queries without always running a full
/// COUNT.
/// </summary>
public static class QueryExtensions
{
    /// <summary>
    /// Method to check if the number of records in a query is equal or less than a certain number.
    /// </summary>
    /// <remarks>
    /// This method is useful to get large amounts of records faster in a query.
    /// Since EF Core's No-Lock query is not available, this method can help fetching the information faster instead of running the query count.
    /// </remarks>
    /// <param name="query">The query being executed</param>
    /// <param name="treshold">The threshold to be used. All queries with less than (or equal to) this amount of records will return true</param>
    /// <typeparam name="T">Any entity in the database.</typeparam>
    /// <returns>True if the query returns less (or equal to) the threshold amount of records.</returns>
    public static async Task<bool> EqualOrLessThanAsync<T>(this IQueryable<T> query, int treshold)
    {
        // The constant ordering is there only so Skip can be applied. Skipping the first treshold
        // rows and asking whether any row remains checks for more than treshold rows without
        // counting them all. For example, with treshold 100, 101 rows give true.
        var tooManyItems = await query
            .OrderBy(_ => 0)
            .Skip(treshold)
            .AnyAsync();
        // No row past the threshold means the query has at most treshold rows.
        return !tooManyItems;
    }

    /// <summary>
    /// Method to retrieve the count of a query or a threshold if the count would be too slow.
    /// </summary>
    /// <remarks>
    /// There is a global parameter that can disable this function. Check PaginatedSearchResponse.HidePaginationTotalResults for further information.
    /// </remarks>
    /// <param name="query">The query being executed</param>
    /// <param name="treshold">The threshold for the count to be executed instead of this function guess the total results.</param>
    /// <param name="searchParams">The search parameters that were used in the queried</param>
    /// <param name="itemsCount">How many items were received</param>
    /// <typeparam name="T">Any entity in the database.</typeparam>
    /// <returns>The guessed total items count or -1 if it cannot be guessed. It can also be 0.</returns>
    public static Task<int> TresholdCountAsync<T>(this IQueryable<T> query, int treshold, PaginatedSearchParams searchParams, int itemsCount,
        bool hidePaginationTotal = true)
    {
         // Takes limit and offset from the search parameters and forwards them.
         return TresholdCountAsync(query, treshold, searchParams.Limit, searchParams.Offset, itemsCount, hidePaginationTotal);
    }

    /// <summary>
    /// Method to retrieve the count of a query or a threshold if the count would be too slow.
    /// </summary>
    /// <remarks>
    /// There is a global parameter that can disable this function. Check PaginatedSearchResponse.HidePaginationTotalResults for further information.
    /// </remarks>
    /// <param name="query">The query being executed</param>
    /// <param name="treshold">The threshold for the count to be executed instead of this function guess the total results.</param>
    /// 
    /// <param name="limit">The limit that was used in the queried</param>
    /// <param name="offset">The offset that was used in the queried</param>
    /// <param name="itemsCount">How many items were received</param>
    /// <typeparam name="T">Any entity in the database.</typeparam>
    /// <returns>The guessed total items count or -1 if it cannot be guessed. It can also be 0.</returns>
    public static async Task<int> TresholdCountAsync<T>(this IQueryable<T> query, int treshold, int limit, int offset, int itemsCount, bool hidePaginationTotal = true)
    {
        // With hidePaginationTotal, which is the default, the database is never queried here and
        // the total is always estimated.
        bool tooManyItems = hidePaginationTotal || !(await query.EqualOrLessThanAsync(treshold));

        int totalItems = 0;
        // A full page is treated as possibly having more rows, so -1 is returned. A short page
        // gives the exact total, for example offset 40 plus 7 items gives 47. An empty page past
        // the end returns the offset.
        if (tooManyItems)
        {
            //If there are more items that there are on the limit, this is not the last page, lets use -1 (not last page math). 
            //Else (if there are less items), use offset + items.Length.
            totalItems = itemsCount == limit ? -1 : offset + itemsCount;
        }
        else
            //If the count is not too expensive, run it.
            totalItems = await query.CountAsync();

        return totalItems;
    }

    /// <summary>
    /// Overload for DocumentUser queries that reads limit and offset from the search parameters.
    /// </summary>
    public static Task<int> TresholdCountDocumentUserAsync(this IQueryable<DocumentUser> query, int treshold, PaginatedSearchParams searchParams, int itemsCount,
        bool hidePaginationTotal = true)
    {
         return TresholdCountDocumentUserAsync(query, treshold, searchParams.Limit, searchParams.Offset, itemsCount, hidePaginationTotal);
    }

    public static Task<int> TresholdCountDocumentUserAsync(this IQueryable<DocumentUser> query,
        int treshold, int limit, int offset, int itemsCount, bool hidePaginationTotal = true)
    {
        // Same behaviour as the generic version, applied to DocumentUser queries.
        return TresholdCountAsync(query, treshold, limit, offset, itemsCount, hidePaginationTotal);
    }
}
