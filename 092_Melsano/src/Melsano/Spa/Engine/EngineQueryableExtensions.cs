/*
 * Small IQueryable helpers that build a query step by step. WhereIf and SortIf add a filter or an
 * ordering only when their condition is true, Paginate pairs the query with a page window, and
 * ToPaginatedResponseAsync runs it through Entity Framework Core.
 */
using System.Linq.Expressions;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Spa.Engine;

/// <summary>
/// A query with the page to take from it; the total count is taken on the whole query.
/// </summary>
public record PaginatedQuery<T>(IQueryable<T> Query, int Offset, int Limit);

public static class EngineQueryableExtensions
{
    public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
        => condition ? query.Where(predicate) : query;

    /// <summary>
    /// Orders by "Property [asc|desc]" when the condition holds.
    /// </summary>
    public static IQueryable<T> SortIf<T>(this IQueryable<T> query, bool condition, string sortExpression)
    {
        if (!condition)
        {
            return query;
        }
        // parts[0] must name a property of T, or Expression.Property throws. A blank sort
        // expression leaves parts empty, and reading parts[0] then throws.
        var parts = sortExpression.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var parameter = Expression.Parameter(typeof(T), "e");
        var property = Expression.Property(parameter, parts[0]);
        var keySelector = Expression.Lambda(property, parameter);
        // A second word that starts with "desc", in any case, sorts descending; for example, "Name
        // DESC" or "Name descending". Anything else, or no second word, sorts ascending.
        var descending = parts.Length > 1 && parts[1].StartsWith("desc", StringComparison.OrdinalIgnoreCase);
        // Building the Queryable.OrderBy call as an expression lets the key type come from the
        // property at run time while keeping the ordering translatable by the query provider.
        var call = Expression.Call(typeof(Queryable), descending ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy),
            new[] { typeof(T), property.Type }, query.Expression, Expression.Quote(keySelector));
        return query.Provider.CreateQuery<T>(call);
    }

    public static PaginatedQuery<T> Paginate<T>(this IQueryable<T> query, int offset, int limit) => new(query, offset, limit);

    public static async Task<PaginatedSearchResponse<TOutput>> ToPaginatedResponseAsync<T, TOutput>(this PaginatedQuery<T> page, Func<T, TOutput> converter)
    {
        // Two database round trips are made: the count runs on the whole query, then the page is
        // fetched. For example, 53 matches with offset 50 and limit 10 give 3 items and a total of
        // 53.
        var total = await page.Query.CountAsync();
        var items = await page.Query.Skip(page.Offset).Take(page.Limit).ToListAsync();
        return new PaginatedSearchResponse<TOutput>(items.Select(converter).ToList(), total);
    }
}
