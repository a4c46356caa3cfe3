/*
 * Fetches one page of an EF Core query. The total count and the page rows come from two separate
 * database queries, and each row is then mapped to the response model.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public static class PaginatedSearchUtils
{
    public static async Task<PaginatedSearchResponse<TModel>> GetAsync<TItem, TModel>(
        this IQueryable<TItem> query, PaginatedSearchParams searchParams,
        Func<TItem, TModel> map)
    {
        // Counts the whole query, not just the page. For example, 95 rows with Offset 90 and Limit
        // 10 give 5 items and a count of 95.
        var count = await query.CountAsync();
        var pageAccounts = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        // Select is deferred, so map runs whenever the sequence is enumerated, not at this line.
        var accountModels = pageAccounts.Select(map);

        return new PaginatedSearchResponse<TModel>(accountModels, count);
    }
}
