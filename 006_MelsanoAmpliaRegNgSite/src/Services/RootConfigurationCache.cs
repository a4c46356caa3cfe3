/*
 * Keeps one in-memory copy of the root configuration and reloads it on a timer, using a shared
 * state entry holding UTC ticks to decide whether a reload is needed. InitAsync must run first: it
 * loads the cache once, then starts a background loop that calls RefreshAsync every minute until
 * the application begins stopping. Each refresh builds a fresh state object and swaps the
 * reference, so readers of Cache see either the old or the new snapshot.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Melsano.AmpliaRegNg.Site.Services;

public class RootConfigurationCache
{
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);
    private RootConfigurationCacheState? cache;
    private Task? refreshTask;
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<RootConfigurationCache> logger;

    /// <summary>
    /// Throws until the first successful RefreshAsync has set the cache, so reading it before
    /// InitAsync completes fails.
    /// </summary>
    public RootConfigurationCache.RootConfigurationCacheState Cache
    {
        get => cache ?? throw new InvalidOperationException("Root configuration cache is in an invalid state");
        set => this.cache = value;
    }

    public RootConfigurationCache(IServiceProvider serviceProvider, ILogger<RootConfigurationCache> logger)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    /// <summary>
    /// The first refresh is awaited, so a failure here propagates to the caller and the loop is
    /// never started.
    /// </summary>
    public async Task InitAsync(CancellationToken ct)
    {
        await RefreshAsync(ct);

        var applicationLifetime = this.serviceProvider.GetRequiredService<IHostApplicationLifetime>();
        this.refreshTask = Task.Run(() => this.RefreshLoopAsync(applicationLifetime.ApplicationStopping));
    }

    public async Task RefreshLoopAsync(CancellationToken ct)
    {
        this.logger.LogInformation("Root configuration cache refreshing started");
        try
        {
            while (true)
            {
                // The delay comes first, so the first looped refresh happens one interval after
                // the initial one.
                await Task.Delay(RefreshInterval, ct);
                ct.ThrowIfCancellationRequested();

                // Errors from a single refresh are logged and the loop continues, while
                // cancellation escapes to the outer catch and ends the loop.
                try
                {
                    await RefreshAsync(ct);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    this.logger.LogError(ex, "An exception has occurred while updating root configuration cache");
                }
            }
        }
        catch (OperationCanceledException)
        {
            this.logger.LogInformation("Root configuration cache refreshing stopped");
        }
        catch (Exception e)
        {
            this.logger.LogError(e, "Root configuration cache refresh loop crashed!");
        }
    }

    public async Task RefreshAsync(CancellationToken ct)
    {
        using (var scope = this.serviceProvider.CreateScope())
        {
            var stateEntryService = scope.ServiceProvider.GetRequiredService<StateEntryService>();

            var timeProvider = scope.ServiceProvider.GetRequiredService<ITimeProvider>();
            var rootConfigurationService = scope.ServiceProvider.GetRequiredService<RootConfigurationService>();

            var dateString = await stateEntryService.GetAsync(Constants.StateEntries.RootConfigurationCacheUpdateDateUtcTicks);

            DateTimeOffset? date = null;
            if (!string.IsNullOrEmpty(dateString))
                date = new DateTimeOffset(long.Parse(dateString), TimeSpan.Zero);

            // Skips only when a cache exists and the stored time is strictly earlier than its
            // Date; for example, a cache dated 10:00 with a stored 09:59 is kept, while a stored
            // 10:01 triggers a reload.
            if (this.cache != null && date.HasValue && date.Value < this.cache.Date)
            {
                this.logger.LogInformation("Root configuration cache already updated. Skipping refresh");
                return;
            }

            this.logger.LogInformation("Updating root configuration cache");

            var tempCache = new RootConfigurationCacheState
            {
                Date = timeProvider.Now, RootConfiguration = await rootConfigurationService.GetAsync()
            };

            this.logger.LogInformation("Updated root configuration cache");

            this.cache = tempCache;

            // Writes a second read of Now, which is a little later than the Date stored in the
            // cache.
            await stateEntryService.CreateOrUpdateAsync(Constants.StateEntries.RootConfigurationCacheUpdateDateUtcTicks, timeProvider.Now.UtcTicks.ToString());
        }
    }

    public class RootConfigurationCacheState
    {
        public DateTimeOffset Date;
        public RootConfiguration RootConfiguration = null!;
    }
}
