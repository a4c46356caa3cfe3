/*
 * Keeps CRL content in memory per repository name, and stamps each entry with an expiry of the
 * current time plus the configured CrlCacheDuration. Expired entries are never removed: TryGet
 * reports them as misses, and the next Put for that name replaces them.
 */
using System.Collections.Concurrent;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services;


public class CacheEntry
{
    public DateTimeOffset ExpiresOn { get; set; }
    public byte[] Value { get; set; }
}


public class CrlCache(
    ILogger<CrlCache> logger,
    IOptions<AmpliaConfig> ampliaConfig,
    ITimeProvider timeProvider) : ICrlCache
{
    /// <summary>
    /// Keys compare case-insensitively, so names that differ only in letter case share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, CacheEntry> entries =
        new(StringComparer.InvariantCultureIgnoreCase);


    public void Put(string repositoryName,byte[] crlContent)
    {
        var entry = new CacheEntry
        {
            ExpiresOn = timeProvider.Now + ampliaConfig.Value.CrlCacheDuration,
            Value = crlContent
        };
        
        entries.AddOrUpdate(repositoryName, entry, (k, v) => entry);
    }


    public bool TryGet(string repositoryName, out byte[] crlContent)
    {
        crlContent = null;
        
        if (!entries.TryGetValue(repositoryName, out var entry))
        {
            logger.LogDebug(EventIds.CrlCacheMiss, "CRL cache miss for repository {RepoName}", repositoryName);
            return false;
        }

        // The bound is exclusive. With a five-minute duration, an entry put at time t is a hit
        // until just before t+5min and a miss from t+5min on.
        if (timeProvider.Now >= entry.ExpiresOn)
        {
            logger.LogDebug(EventIds.CrlCacheExpired, "CRL cache expired for repository {RepoName}", repositoryName);
            return false;
        }

        logger.LogTrace(EventIds.CrlCacheHit, "CRL cache hit for repository {RepoName}", repositoryName);
        
        crlContent = entry.Value;
        return true;
    }
}
