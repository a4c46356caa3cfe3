/*
 * Keeps an in-memory snapshot of SAF entities, grouped by type, and of feature types with their
 * values, all loaded from the database, and answers lookups from that snapshot. InitAsync must be
 * awaited first. It loads the snapshot once, then starts a background loop that waits the
 * configured timeout and reloads until the application begins stopping. Each reload builds a new
 * state object and then swaps the reference, so readers see either the old snapshot or the new
 * one, whole. Every lookup goes through Cache, which throws until the first load has finished.
 */
namespace Melsano.AmpliaRegNg.Site.Services;

using Configuration;
using PdfService;
using Classes;
using Entities;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Hosting;
using SafClient;
using System.Collections.Generic;

public class SafCache
{
    /// <summary>
    /// Null until the first RefreshAsync completes; after that it is only ever replaced by a fully
    /// built state.
    /// </summary>
    private SafCacheState? cache;
    private Task? refreshTask;

    private IServiceProvider serviceProvider;
    private ILogger<SafCache> logger;
    private IOptions<SafConfig> safConfig;
    public SafCacheState Cache
    {
        get
        {
            return cache ?? throw new InvalidOperationException("SAF cache is in an invalid state");
        }
        set
        {
            cache = value;
        }
    }

    public class SafCacheState
    {
        public DateTimeOffset Date;
        public Dictionary<SafEntityTypes, List<SafEntity>> Entities;
        public List<SafFeatureType> FeatureTypes;
    }

    public SafCache(IServiceProvider serviceProvider, ILogger<SafCache> logger, IOptions<SafConfig> safConfig)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.safConfig = safConfig;
    }

    public async Task InitAsync(CancellationToken ct)
    {
        await RefreshAsync(ct);
        var applicationLifetime = this.serviceProvider.GetRequiredService<IHostApplicationLifetime>();
        // The loop runs detached, so InitAsync returns right after the first load. A failure in
        // that first load reaches the caller, while failures in later reloads are only logged.
        refreshTask = Task.Run(async () =>
        {
            await RefreshLoopAsync(applicationLifetime.ApplicationStopping);
        });
    }

    public async Task RefreshLoopAsync(CancellationToken ct)
    {
        logger.LogInformation("SAF cache refreshing started");
        try
        {
            while (true)
            {
                // Waiting before each reload means the first background refresh happens one
                // timeout after the initial load, not immediately.
                await Task.Delay(safConfig.Value.CacheTimeout, ct);
                ct.ThrowIfCancellationRequested();
                try
                {
                    await RefreshAsync(ct);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    logger.LogError(e, "An exception has occurred while updating SAF cache");
                }
            }
        }
        catch (OperationCanceledException)
        {
            logger.LogInformation("SAF cache refreshing stopped");
        }
        catch (Exception e)
        {
            logger.LogError(e, "SAF cache refresh loop crashed!");
        }
    }

    public async Task RefreshAsync(CancellationToken ct)
    {
        // A new scope is created for each refresh so the scoped database context and services are
        // disposed when the method returns.
        using var scope = serviceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var stateEntryService = scope.ServiceProvider.GetRequiredService<StateEntryService>();

        var timeProvider = scope.ServiceProvider.GetRequiredService<ITimeProvider>();

        // The state entry holds UTC ticks of the last data update. If it is missing or empty,
        // updateDate stays null and the refresh always runs.
        var updateDateStr = await stateEntryService.GetAsync(Constants.StateEntries.SafEntitiesLastUpdateDateUtcTicks);
        DateTimeOffset? updateDate = null;
        if (!string.IsNullOrEmpty(updateDateStr))
        {
            updateDate = new DateTimeOffset(long.Parse(updateDateStr), TimeSpan.Zero);
        }

        // The refresh is skipped only when a snapshot exists and the recorded update is strictly
        // older than it. For example, an update at 10:00 with a snapshot at 10:05 skips; an update
        // at 10:06 reloads.
        if (cache != null && updateDate.HasValue && updateDate.Value < cache.Date)
        {
            logger.LogInformation("SAF already updated. Skipping refresh");
            return;
        }

        var newCache = new SafCacheState();
        // The date is taken before querying, so an update that finishes during the load is later
        // than Date and triggers the next reload.
        newCache.Date = timeProvider.Now;

        logger.LogInformation("Updating SAF cache");
        // Sorting by code before GroupBy keeps each type's list in code order, because GroupBy
        // preserves source order within a group.
        newCache.Entities = (await db.SafEntities.OrderBy(sft => sft.Code).ToListAsync(ct))
            .GroupBy(sft => sft.Type)
            .ToDictionary(g => g.Key, g => g.ToList());
        logger.LogInformation("Updated SAF entities cache");

        newCache.FeatureTypes = await db.SafFeatureTypes
            .Include(sft => sft.Values)
            .OrderBy(sft => sft.Code)
            .ToListAsync(ct);

        // Include does not order the child collection, so each type's values are sorted by code in
        // memory.
        foreach (var sft in newCache.FeatureTypes) {
            sft.Values = sft.Values.OrderBy(v => v.Code).ToList();
        }

        logger.LogInformation("Updated SAF feature types cache");
        this.cache = newCache;

        // A simple consistency check.
        if (this.GetPhotoFeatureType() == null) {
            logger.LogWarning("Unable to find SAF photo. This can happen if SafSyncJob has never runned");
        }
    }

    /// <summary>
    /// Results follow cache order, not the order of the ids passed in, and a repeated id does not
    /// repeat its value.
    /// </summary>
    public List<SafFeatureValue>? GetFeatureValue(List<Guid> features) {
        var featureValues = this.GetFeatureValues();
        if (featureValues == null) return null;
        return featureValues.Where(fv => features.Contains(fv.Id)).ToList();
    }

    public IEnumerable<SafEntity>? GetEntities(SafEntityTypes type)
    {
        // A type with no rows has no key, so the caller gets null rather than an empty sequence.
        Cache.Entities.TryGetValue(type, out var ret);
        return ret;
    }

    public SafEntity? GetEntity(SafEntityTypes type, int code)
    {
        var ret = GetEntities(type);
        if (ret == null) return null;
        return ret.Where(e => e.Code == code).FirstOrDefault();
    }

    public IEnumerable<SafEntity>? GetEntities(SafEntityTypes type, IEnumerable<int> codes)
    {
        var ret = GetEntities(type);
        if (ret == null) return null;
        // Lazy: codes are checked on enumeration, against the list captured from the snapshot
        // current at this call.
        return ret.Where(e => codes.Contains(e.Code));
    }

    public IEnumerable<SafFeatureValue>? GetFeatureValues()
    {
        // Lazily flattens values across all feature types, ordered by type code and then by value
        // code.
        return Cache.FeatureTypes.SelectMany(sft => sft.Values);
    }
    
    public SafFeatureValue? GetFeatureValue(int code)
    {
        var fvs = GetFeatureValues();
        if (fvs == null) return null;
        return fvs.Where(fv => fv.Code == code).FirstOrDefault();
    }

    public SafEntity? GetPhotoFeatureType()
    {
        var entities = GetEntities(SafEntityTypes.IdentityDocType);
        if (entities == null) return null;
        // Returns the first identity-document-type entity whose uppercased name equals the
        // literal, so the match ignores case.
        return entities.FirstOrDefault(se => se.Name.ToUpper() == "FOTO");
    }

    public SafEntity? GetIdentityDocType()
    {
        var entities = GetEntities(SafEntityTypes.IdentityDocType);
        if (entities == null) return null;
        // Same case-insensitive name match as GetPhotoFeatureType, against a different literal.
        return entities.FirstOrDefault(se => se.Name.ToUpper() == "DOCUMENTO DE IDENTIDADE");
    }
}
