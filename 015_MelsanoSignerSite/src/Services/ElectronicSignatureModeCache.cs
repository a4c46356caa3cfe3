/*
 * Keeps one cached electronic signature mode with an expiry and reloads it through a
 * caller-supplied delegate when it is missing or stale; callers that find it stale at the same
 * time may each run the loader.
 */
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public class ElectronicSignatureModeCache
{
    private readonly ITimeService                                                      timeService;
    private readonly IOptions<InstanceSignatureCertificateConfig>                      config;
    private          Snapshot                                                          snapshot;

    public ElectronicSignatureModeCache(
        ITimeService                                                      timeService,
        IOptions<InstanceSignatureCertificateConfig>                      config)
    {
        this.timeService = timeService;
        this.config      = config;
    }

    public async Task<Api.ElectronicSignatureModes> GetOrLoadAsync(Func<Task<Api.ElectronicSignatureModes>> loadAsync)
    {
        var current = Volatile.Read(ref snapshot);
        var now     = timeService.GetDateNow();
        // A time equal to Expiration counts as stale, so an interval of zero reloads on every
        // call.
        if (current != null && now < current.Expiration)
        {
            return current.Mode;
        }

        var mode    = await loadAsync();
        var expires = TimeSpan.FromSeconds(Math.Max(0, config.Value.CacheRecheckIntervalInSeconds));
        // Expiry counts from now, which was read before loading. The swap succeeds only if the
        // snapshot is still the one read on entry; if another caller or Invalidate changed it
        // meanwhile, this result is returned but not cached.
        Interlocked.CompareExchange(ref snapshot, new Snapshot(mode, now.Add(expires)), current);
        return mode;
    }

    public void Invalidate()
    {
        Volatile.Write(ref snapshot, null);
    }

    private sealed record Snapshot(Api.ElectronicSignatureModes Mode, DateTimeOffset Expiration);
}
