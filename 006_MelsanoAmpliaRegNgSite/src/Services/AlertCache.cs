/*
 * Keeps an in-memory count of orders whose Alert flag is set. InitAsync runs one awaited refresh,
 * then starts a background loop that waits CacheTimeout and refreshes again until the application
 * begins stopping. Each refresh reads a shared state entry holding the UTC ticks of the last
 * recorded refresh and compares it with the local cache date to decide whether to recount. After a
 * recount it writes a fresh timestamp back to that entry.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

public class AlertCache
{
    private AlertCacheState? cache = null;

    public AlertCacheState Cache
    {
        // Reading Cache throws until a refresh has assigned cache, so callers must wait for
        // InitAsync to finish first.
        get => cache ?? throw new InvalidOperationException("Alert cache is in an invalid state");
        set => cache = value;
    }

    private Task? refreshTask;

    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<AlertCache> logger;
    private readonly IOptions<AlertConfig> alertConfig;

    public AlertCache(IServiceProvider serviceProvider, ILogger<AlertCache> logger,
        IOptions<AlertConfig> alertConfig)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.alertConfig = alertConfig;
    }

    public async Task InitAsync(CancellationToken ct)
    {
        // This first refresh is awaited, so Cache is usable once InitAsync returns. A failure here
        // reaches the caller instead of being logged by the loop.
        await RefreshAsync(ct);

        var applicationLifetime = serviceProvider.GetRequiredService<IHostApplicationLifetime>();

        // The loop is tied to ApplicationStopping, not to the ct passed into InitAsync, so it
        // keeps running after that token is cancelled.
        refreshTask = Task.Run(() => RefreshLoopAsync(applicationLifetime.ApplicationStopping));
    }

    public async Task RefreshLoopAsync(CancellationToken ct)
    {
        logger.LogInformation("Alert cache refreshing started");

        try
        {
            while (true)
            {
                // The delay comes before each refresh, so the loop's first refresh happens one
                // CacheTimeout after initialization.
                await Task.Delay(alertConfig.Value.CacheTimeout, ct);
                ct.ThrowIfCancellationRequested();

                try
                {
                    await RefreshAsync(ct);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Any failure other than cancellation is logged and the loop carries on.
                    // Cancellation falls through to the outer catch and ends the loop.
                    logger.LogError(ex, "An exception has occurred while updating alert cache");
                }
            }
        }
        catch (OperationCanceledException)
        {
            // application shutdown cancel
            logger.LogInformation("Alert cache refreshing stopped");
        }
        catch (Exception ex)
        {
            // unexpected error
            logger.LogError(ex, "Alert cache refresh loop crashed!");
        }
    }

    public async Task RefreshAsync(CancellationToken ct)
    {
        // A scope is created for each refresh because the database context and the state service
        // are resolved from it. All of them are disposed when the method returns.
        using var scope = serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var stateEntryService = scope.ServiceProvider.GetRequiredService<StateEntryService>();
        var timeProvider = scope.ServiceProvider.GetRequiredService<ITimeProvider>();

        string? lastUpdateDateUtcTicksString = await stateEntryService.GetAsync(Constants.StateEntries.AlertCacheUpdateDateUtcTicks);

        DateTimeOffset? lastUpdateDate = null;

        // The entry stores UTC ticks, so it is rebuilt with a zero offset. A non-numeric value
        // makes long.Parse throw.
        if (!string.IsNullOrEmpty(lastUpdateDateUtcTicksString))
            lastUpdateDate = new(long.Parse(lastUpdateDateUtcTicksString), TimeSpan.Zero);

        // Skips only when the stored time is earlier than the local cache Date. For example, Date
        // 10:00:00 with a stored time of 10:00:02 does not skip, because the stored time is read
        // after the count.
        if (cache != null && lastUpdateDate.HasValue && lastUpdateDate.Value < cache.Date)
        {
            logger.LogInformation("Alert cache already updated. Skipping refresh");
            return;
        }

        // Date is taken before the count query, so it is always earlier than the timestamp stored
        // at the end.
        var newCache = new AlertCacheState
        {
            Date = timeProvider.Now
        };

        logger.LogInformation("Updating alert cache");

        newCache.OrderCount = await dbContext.Orders
            .Where(o => o.Alert)
            .CountAsync(ct);

        logger.LogInformation("Updated alert cache");

        // The whole state object is swapped in one assignment, so readers see either the old count
        // or the new one.
        cache = newCache;

        // This runs after the swap. If the write fails, the new count is already in use and the
        // exception still propagates.
        await stateEntryService.CreateOrUpdateAsync(Constants.StateEntries.AlertCacheUpdateDateUtcTicks,
            timeProvider.Now.UtcTicks.ToString());
    }

    public class AlertCacheState
    {
        public DateTimeOffset Date;
        public int OrderCount;
    }
}
