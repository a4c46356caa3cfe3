using Microsoft.Extensions.Options;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;

namespace Microsoft.EntityFrameworkCore;

public static class QueryableExtensions
{
    /// <summary>
    /// Gets or sets the query configuration options, which contain the query time quotas.
    /// </summary>
    public static IOptionsSnapshot<QueryConfig> QueryConfig { get; set; } = null!;

    /// <summary>
    /// Executes a count query with a time quota.
    /// </summary>
    public static async Task<int> CountWithTimeQuotaAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default)
    {
        // The quota is looked up under the entity type's name first, then the unnamed options,
        // then the built-in default, so one entity can get its own limit.
        var timeQuota = QueryConfig.Get(typeof(T).Name).CountTimeQuota ?? QueryConfig.Value.CountTimeQuota ?? Constants.DefaultQueryTimeQuota;
        var (timeQuotaToken, linkedToken) = createLinkedTokenWithTimeQuota(timeQuota, cancellationToken);
        try
        {
            return await query.CountAsync(linkedToken);
        }
        catch (OperationCanceledException) when (timeQuotaToken.IsCancellationRequested)
        {
            // When only the quota expired, a fixed large count is returned instead of failing, so
            // paging still works; a cancellation from the caller still propagates.
            return 1_000_000;
        }
    }

    /// <summary>
    /// Executes the query and returns the first element, or its default value, with a time quota.
    /// </summary>
    public static async Task<T?> FirstOrDefaultWithTimeQuotaAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default) where T : class
    {
        var timeQuota = QueryConfig.Get(typeof(T).Name).FirstOrDefaultTimeQuota ?? QueryConfig.Value.FirstOrDefaultTimeQuota ?? Constants.DefaultQueryTimeQuota;
        var (timeQuotaToken, linkedToken) = createLinkedTokenWithTimeQuota(timeQuota, cancellationToken);
        try
        {
            return await query.FirstOrDefaultAsync(linkedToken);
        }
        catch (OperationCanceledException) when (timeQuotaToken.IsCancellationRequested)
        {
            // A timed-out lookup reads as "not found"; callers cannot tell it apart from an empty
            // result.
            return default;
        }
    }

    /// <summary>
    /// The quota token is returned separately so callers can tell a quota expiry from a caller
    /// cancellation in their exception filters.
    /// </summary>
    private static (CancellationToken TimeQuotaToken, CancellationToken LinkedToken) createLinkedTokenWithTimeQuota(TimeSpan timeQuota, CancellationToken cancellationToken)
    {
        var timeQuotaToken = new CancellationTokenSource(timeQuota).Token;
        var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeQuotaToken).Token;
        return (timeQuotaToken, linkedToken);
    }

    /// <summary>
    /// Executes the query and returns the results, skipping and taking the specified number of items.
    /// </summary>
    public static async Task<PaginatedSearchResponse<TDestination>> ToListPaginatedAsync<TSource, TDestination, TKey>(this IQueryable<TSource> query,
        PaginatedSearchParams searchParams,
        Expression<Func<TSource, TKey>> keySelector,
        Func<TSource, TDestination> converter)
    {
        // Ordering must come before Skip/Take, or the pages would not be stable between requests.
        query = query.OrderBy(keySelector, searchParams.Order);

        // The count runs under the quota, but the page query below has no quota and no
        // cancellation token.
        var count = await query.CountWithTimeQuotaAsync();

        var tmp = await query.Skip(searchParams.Offset).Take(searchParams.Limit).TagWithFuncName().ToListAsync();
        // The conversion is lazy and runs again each time the results are enumerated.
        var results = tmp.Select(converter);
        return new PaginatedSearchResponse<TDestination>(results, count);
    }

    /// <summary>
    /// Adds an tag to the query with the calling method name, so that it can be easily identified in SQL logs.
    /// </summary>
	public static IQueryable<T> TagWithFuncName<T>(this IQueryable<T> source, [CallerMemberName] string memberName = "")
        => source.TagWith(memberName);
}
