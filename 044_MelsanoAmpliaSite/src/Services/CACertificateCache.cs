/*
 * Holds CA certificates and chains in memory, in two separate case-insensitive dictionaries keyed
 * by repository name. Each entry is stamped with an expiry of the current time plus the configured
 * CACertCacheDuration. Put and PutChain write through one shared helper, and TryGet and
 * TryGetChain read through another, logging a miss, an expiry or a hit. Expired entries are not
 * removed; they report false until the next put replaces them.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;

namespace Melsano.Amplia.Site.Services;

public class CACertificateCache
{
    private readonly ConcurrentDictionary<string, CacheEntry> certEntries = new ConcurrentDictionary<string, CacheEntry>(StringComparer.InvariantCultureIgnoreCase);
    private readonly ConcurrentDictionary<string, CacheEntry> chainEntries = new ConcurrentDictionary<string, CacheEntry>(StringComparer.InvariantCultureIgnoreCase);

    private readonly ILogger<CACertificateCache> logger;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    private readonly ITimeProvider timeProvider;


    public CACertificateCache(
        ILogger<CACertificateCache> logger,
        IOptions<AmpliaConfig> ampliaConfig,
        ITimeProvider timeProvider)
    {
        this.logger = logger;
        this.ampliaConfig = ampliaConfig;
        this.timeProvider = timeProvider;
    }


    public void Put(string repositoryName, byte[] caCertContent)
    {
        put(certEntries, repositoryName, caCertContent);
    }

    public void PutChain(string repositoryName, byte[] chainContent)
    {
        put(chainEntries, repositoryName, chainContent);
    }

    private void put(ConcurrentDictionary<string, CacheEntry> dictionary, string repositoryName, byte[] value)
    {
        var entry = new CacheEntry
        {
            ExpiresOn = timeProvider.Now + ampliaConfig.Value.CACertCacheDuration,
            Value = value
        };

        // Replaces any existing entry for the key, so a later put resets both the value and the
        // expiry.
        dictionary.AddOrUpdate(repositoryName, entry, (k, v) => entry);
    }


    public bool TryGet(string repositoryName, out byte[] caCertContent)
    {
        return tryGet(certEntries, repositoryName, out caCertContent);
    }

    public bool TryGetChain(string repositoryName, out byte[] chainContent)
    {
        return tryGet(chainEntries, repositoryName, out chainContent);
    }

    private bool tryGet(ConcurrentDictionary<string, CacheEntry> dictionary, string repositoryName, out byte[] caCertContent)
    {
        caCertContent = null;

        if (!dictionary.TryGetValue(repositoryName, out var entry))
        {
            logger.LogDebug(EventIds.CACertCacheMiss, "CA certificate cache miss for repository {RepoName}", repositoryName);
            return false;
        }

        // An entry counts as expired at exactly its expiry instant; with a 10-minute duration, a
        // value put at time t is served until just before t plus 10 minutes.
        if (timeProvider.Now >= entry.ExpiresOn)
        {
            logger.LogDebug(EventIds.CACertCacheExpired, "CA certificate cache expired for repository {RepoName}", repositoryName);
            return false;
        }

        logger.LogTrace(EventIds.CACertCacheHit, "CA certificate cache hit for repository {RepoName}", repositoryName);

        // The stored value is null when null was put, and that still returns true, so the absence
        // itself is cached.
        caCertContent = entry.Value;
        return true;
    }

}
