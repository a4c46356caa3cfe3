/*
 * Decides whether a subscription may run another transaction of a given type by comparing a cached
 * per-type usage count with a limit taken from the subscription or from the configured defaults.
 * Counts come from the per-type transaction counts of the subscription's latest invoice, and a
 * cache miss stores every type from that invoice at once, keyed per subscription and type, for the
 * configured duration. The overloads without a subscription id resolve it from the request context
 * and skip root subscriptions. The Ensure methods turn a Block status into an ApiException, while
 * GetStatusAsync only reports it. When the options disable limiting, every public path returns Ok.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Invoicing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

public class TransactionLimitingService
{
    private readonly ILogger<TransactionLimitingService> _logger;
    private readonly IOptions<TransactionLimitingOptions> _options;
    private readonly IMemoryCache _memoryCache;
    private readonly RequestContext _requestContext;
    private readonly SubscriptionCache _subscriptionCache;
    private readonly InvoicesRepository _invoicesRepository;

    public TransactionLimitingService(
        ILogger<TransactionLimitingService> logger,
        IOptions<TransactionLimitingOptions> options,
        IMemoryCache memoryCache,
        RequestContext requestContext,
        SubscriptionCache subscriptionCache,
        InvoicesRepository repositoy)
    {
        _logger = logger;
        _options = options;
        _memoryCache = memoryCache;
        _requestContext = requestContext;
        _subscriptionCache = subscriptionCache;
        _invoicesRepository = repositoy;
    }

    /// <summary>
    /// Ensures transaction limit is not reached. Throws if transaction limit is reached.
    /// </summary>
    /// <param name="type">Transaction type to validate limit.</param>
    /// <returns><see cref="TransactionLimitingStatus.Warning"/> if a warning is detected.</returns>
    /// <exception cref="ApiException"></exception>
    public async Task<TransactionLimitingStatus> EnsureTransactionLimitNotReachedAsync(TransactionTypesV2 type)
    {
        var subId = getEnforceableRequestSubscriptionId();
        if (subId is not null) return await EnsureTransactionLimitNotReachedAsync(subId.Value, type);
        return TransactionLimitingStatus.Ok;
    }

    /// <summary>
    /// Ensures transaction limit is not reached. Throws if transaction limit is reached.
    /// </summary>
    /// <param name="subId">Subscription to check limits.</param>
    /// <param name="type">Transaction type to validate limit.</param>
    /// <returns><see cref="TransactionLimitingStatus.Warning"/> if a warning is detected.</returns>
    /// <exception cref="ApiException"></exception>
    public async Task<TransactionLimitingStatus> EnsureTransactionLimitNotReachedAsync(Guid subId, TransactionTypesV2 type)
    {
        // Checked again here because this overload can be called directly with a subscription id,
        // bypassing the request-based check.
        if (!_options.Value.Enabled)
        {
            return TransactionLimitingStatus.Ok;
        }

        var status = await GetStatusAsync(subId, type).ConfigureAwait(false);

        // Only Block throws; Warn and Ok are handed back for the caller to act on.
        if (status == TransactionLimitingStatus.Block)
        {
            throw new ApiException(ErrorCodesV2.TransactionLimitReached,
                $"Transaction limit has been reached for {type} on subscription: {subId}");
        }
        return status;
    }

    public async Task<TransactionLimitingStatus> GetStatusAsync(TransactionTypesV2 type)
    {
        var subId = getEnforceableRequestSubscriptionId();
        if (subId is not null) return await GetStatusAsync(subId.Value, type);
        return TransactionLimitingStatus.Ok;
    }

    /// <summary>
    /// Returns null, meaning no limit applies, when limiting is disabled or the request's
    /// subscription is root; otherwise it returns the subscription's database id.
    /// EnsureSubscriptionSpecified runs before RequestSubscription.Value is read.
    /// </summary>
    private Guid? getEnforceableRequestSubscriptionId()
    {
        if (!_options.Value.Enabled) return null;

        _requestContext.EnsureSubscriptionSpecified();

        if (_requestContext.RequestSubscription.Value.IsRoot) return null;

        return _requestContext.RequestSubscriptionDbId!.Value;
    }

    public async Task<TransactionLimitingStatus> GetStatusAsync(Guid subId, TransactionTypesV2 type)
    {
        if (!_options.Value.Enabled)
        {
            return TransactionLimitingStatus.Ok;
        }

        // On a miss, the whole count dictionary from the latest invoice is cached, so later checks
        // for other types of the same subscription hit the cache until their entries expire.
        // getTransactionsCountAsync always puts the requested type in the dictionary, so the
        // indexer read below has a key to find.
        if (!_memoryCache.TryGetValue(getUsedTransactionsCacheKey(subId, type), out int usedTransactionMonth))
        {
            var transactionsCount = await getTransactionsCountAsync(subId, type);
            updateCache(subId, transactionsCount);
            usedTransactionMonth = transactionsCount[type];
        }

        Entities.Subscription subscription = await _subscriptionCache.GetAsync(subId);
        int? transactionsLimit = GetTransactionsLimit(type, subscription);

        // Null means neither the subscription nor the defaults set a finite limit for this type.
        if (transactionsLimit is null)
        {
            return TransactionLimitingStatus.Ok;
        }

        // Reaching the limit blocks, not only passing it: 100 used of a limit of 100 returns
        // Block.
        if (usedTransactionMonth >= transactionsLimit)
        {
            _logger.LogWarning(EventIds.TransactionLimitReached,
                "The subscription {subId} exceeded the total of {type} transactions in the month. Used {used} / {limit}", subId, type,
                usedTransactionMonth, transactionsLimit);
            return TransactionLimitingStatus.Block;
        }

        // The cast to double? avoids integer division. With a WarningRatio of 0.8 and a limit of
        // 100, 80 used gives 0.8 and returns Warn, while 79 gives 0.79 and returns Ok.
        if ((usedTransactionMonth / (double?)transactionsLimit) >= _options.Value.WarningRatio)
        {
            return TransactionLimitingStatus.Warn;
        }

        return TransactionLimitingStatus.Ok;
    }

    /// <summary>
    /// Every type present in the invoice gets its own entry, each with the same CacheDuration.
    /// </summary>
    private void updateCache(Guid subId, Dictionary<TransactionTypesV2, int> transactionsCount)
    {
        foreach (var transactionCount in transactionsCount)
        {
            _memoryCache.Set(getUsedTransactionsCacheKey(subId, transactionCount.Key), transactionCount.Value, _options.Value.CacheDuration);
        }
    }

    /// <summary>
    /// Returns the latest invoice's per-type counts, with the requested type added as 0 when it is
    /// absent; with no invoice or no counts, it returns a one-entry dictionary holding the type
    /// with 0.
    /// </summary>
    private async Task<Dictionary<TransactionTypesV2, int>> getTransactionsCountAsync(Guid subId,
        TransactionTypesV2 type)
    {
        var currentInvoice = await _invoicesRepository.GetLatestInvoiceAsync(subId);

        var transactionsCount = currentInvoice?.TransactionCounts;
        if (transactionsCount == null || transactionsCount.Count == 0)
        {
            transactionsCount = new Dictionary<TransactionTypesV2, int> { { type, 0 } };
        }
        else if (!transactionsCount.ContainsKey(type))
        {
            transactionsCount[type] = 0;
        }

        return transactionsCount;
    }

    /// <summary>
    /// Example key: TransactionCounts/&lt;subscription guid&gt;/&lt;type name&gt;, so entries never
    /// collide across subscriptions or types.
    /// </summary>
    private static string getUsedTransactionsCacheKey(Guid subId, TransactionTypesV2 type) =>
        $"{"TransactionCounts"}/{subId}/{type}";


    /// <summary>
    /// A limit set on the subscription for the type takes precedence over the configured default,
    /// even when the default is lower. Either value equal to UnlimitedTransactionLimit yields null,
    /// and so does a type found in neither map.
    /// </summary>
    public int? GetTransactionsLimit(TransactionTypesV2 type, Entities.Subscription subscription)
    {
        if ((subscription.TransactionLimits?.TryGetValue(type, out var limit) ?? false))
        {
            return limit == Constants.UnlimitedTransactionLimit ? null : limit;
        }

        if (_options.Value.TransactionLimits.TryGetValue(type, out var defaultLimit))
        {
            return defaultLimit == Constants.UnlimitedTransactionLimit ? null : defaultLimit;
        }

        return null;
    }
}
