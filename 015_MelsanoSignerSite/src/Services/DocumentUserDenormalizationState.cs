/*
 * Caches whether the document-user denormalization backfill is marked done, so callers don't query
 * the Settings table on every check. IsBackfillCompletedAsync returns the cached flag until the
 * configured interval passes, then re-queries through QueryBackfillCompletedAsync.
 * MarkBackfillCompleted sets the flag to true in memory without touching the database.
 */
using Melsano.Signer.Site.Business.Repositories;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public class DocumentUserDenormalizationState
{
    private readonly  IOptions<AppGeneralConfig> generalConfig;
    private const int DefaultCacheSeconds = 60;

    private volatile bool backfillCompleted;
    private volatile bool hasValue;
    private long         checkedAtTicks;

    public DocumentUserDenormalizationState(IOptions<AppGeneralConfig> generalConfig)
    {
        this.generalConfig = generalConfig;
    }

    /// <summary>
    /// True only when a global setting row with the completion key (no agent, no subscription)
    /// holds exactly bool.TrueString, that is "True"; any other value counts as not completed.
    /// </summary>
    public static Task<bool> QueryBackfillCompletedAsync(
        AppDbContext     db,
        CancellationToken ct = default)
    {
        var key            = Settings.DocumentUserDenormalizationCompleted.Key;
        var completedValue = bool.TrueString;
        return db.Settings.AnyAsync(s =>
            s.Key == key &&
            s.AgentId == null &&
            s.SubscriptionId == null &&
            s.Value == completedValue, ct);
    }

    public async Task<bool> IsBackfillCompletedAsync(
        AppDbContext        db,
        CancellationToken ct = default)
    {
        var now = Environment.TickCount64;
        // The monotonic tick count drives expiry, so wall-clock changes have no effect; hasValue
        // stops the initial zero ticks from counting as a fresh result.
        if (hasValue && now - Interlocked.Read(in checkedAtTicks) < CacheMilliseconds())
        {
            return backfillCompleted;
        }

        var completed = await QueryBackfillCompletedAsync(db, ct);
        store(completed);
        return backfillCompleted;
    }

    public void MarkBackfillCompleted()
    {
        store(true);
    }

    private void store(bool completed)
    {
        // hasValue is written last, so a reader that sees it true also finds the flag and
        // timestamp already stored.
        backfillCompleted = completed;
        Interlocked.Exchange(ref checkedAtTicks, Environment.TickCount64);
        hasValue = true;
    }

    private long CacheMilliseconds()
    {
        var cacheSeconds = generalConfig.Value.DocumentUserDenormalizationStateCacheSeconds;
        // A negative setting falls back to 60 seconds. Zero turns caching off, since the elapsed
        // difference is never below zero. Example: 30 gives 30000 ms.
        return (cacheSeconds >= 0 ? cacheSeconds : DefaultCacheSeconds) * 1000L;
    }
}
