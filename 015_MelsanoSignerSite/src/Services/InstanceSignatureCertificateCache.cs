using Melsano.Pki;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Contains the instance signature certificate key material.
    /// </summary>
    public class InstanceSignatureCertificateKeyMaterial
    {
        /// <summary>
        /// The instance signature certificate with its private key.
        /// </summary>
        public PKCertificateWithKey CertificateWithKey { get; init; }

        /// <summary>
        /// The number of key entries.
        /// </summary>
        public int KeyEntryCount { get; init; }
    }

    /// <summary>
    /// Caches the instance signature certificate key material of the active scope.
    /// The identity of the active scope is resolved at most once per configured recheck interval,
    /// and the key material is rebuilt only when the resolved identity changes.
    /// </summary>
    public class InstanceSignatureCertificateCache
    {
        /// <summary>
        /// The wait before retrying a refresh that failed while a cached key material is still
        /// available, so that the sign requests do not retry a failing build.
        /// </summary>
        public static readonly TimeSpan FailureBackoff = TimeSpan.FromSeconds(30);

        private readonly ITimeService timeService;
        private readonly IOptions<InstanceSignatureCertificateConfig> config;
        private readonly ILogger<InstanceSignatureCertificateCache> logger;
        private readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);
        private readonly object publishLock = new object();

        private Snapshot snapshot;
        private long generation;

        public InstanceSignatureCertificateCache(
            ITimeService timeService,
            IOptions<InstanceSignatureCertificateConfig> config,
            ILogger<InstanceSignatureCertificateCache> logger)
        {
            this.timeService = timeService;
            this.config = config;
            this.logger = logger;
        }

        /// <summary>
        /// The wait between the rechecks of the resolved instance signature certificate identity.
        /// </summary>
        public TimeSpan RecheckInterval => TimeSpan.FromSeconds(Math.Max(0, config.Value.CacheRecheckIntervalInSeconds));

        /// <summary>
        /// Gets the key material of the instance signature certificate identity resolved from the active scope.
        /// 
        /// A null identity results in no key material.
        /// </summary>
        public async Task<InstanceSignatureCertificateKeyMaterial> GetOrLoadAsync<TIdentity>(
            Func<Task<TIdentity>> resolveIdentityAsync,
            Func<TIdentity, Task<InstanceSignatureCertificateKeyMaterial>> loadAsync)
            where TIdentity : class
        {
            var current = Volatile.Read(ref snapshot);

            if (current != null)
            {
                // A caller past the recheck time still gets the cached value if another caller is
                // already refreshing, so only one refresh runs at a time and nobody waits on it.
                if (timeService.GetDateNow() < current.NextRecheck || !refreshLock.Wait(0))
                {
                    return current.Value;
                }
            }
            else
            {
                // With nothing cached yet, every caller waits for the first load.
                await refreshLock.WaitAsync();
            }

            try
            {
                // Read again under the lock, because another caller may have refreshed in the
                // meantime.
                current = Volatile.Read(ref snapshot);

                if (current != null && timeService.GetDateNow() < current.NextRecheck)
                {
                    return current.Value;
                }

                return await refreshAsync(current, resolveIdentityAsync, loadAsync);
            }
            finally
            {
                refreshLock.Release();
            }
        }

        private async Task<InstanceSignatureCertificateKeyMaterial> refreshAsync<TIdentity>(
            Snapshot current,
            Func<Task<TIdentity>> resolveIdentityAsync,
            Func<TIdentity, Task<InstanceSignatureCertificateKeyMaterial>> loadAsync)
            where TIdentity : class
        {
            // This is captured before the slow work, so an Invalidate made during it makes the
            // result recheck at once.
            var generation = Interlocked.Read(ref this.generation);

            try
            {
                var identity = await resolveIdentityAsync();
                var value = current?.Value;

                // The identities are compared with Equals. An identity type without an Equals
                // override reloads the key material on every recheck.
                if (current == null || !Equals(identity, current.Identity))
                {
                    // A null identity caches null until the next recheck.
                    value = identity == null ? null : await loadAsync(identity);
                }

                publish(new Snapshot(identity, value, timeService.GetDateNow().Add(RecheckInterval)), generation);

                return value;
            }
            catch (Exception ex) when (current != null)
            {
                logger.LogError(ex, "Could not refresh the instance signature certificate, keeping the cached one ({CachedIdentity}) for {BackoffSeconds} seconds", current.Identity, FailureBackoff.TotalSeconds);

                // The old identity and key material are kept, and the next retry comes after
                // FailureBackoff instead of after RecheckInterval.
                publish(current with { NextRecheck = timeService.GetDateNow().Add(FailureBackoff) }, generation);

                return current.Value;
            }
        }

        private void publish(Snapshot next, long startGeneration)
        {
            /*
             * When the cache was invalidated while the key material was being built,
             * the snapshot is published with an immediate recheck.
             */
            lock (publishLock)
            {
                // The generation is read under the same lock that Invalidate increments it under.
                if (generation != startGeneration)
                {
                    next = next with { NextRecheck = DateTimeOffset.MinValue };
                }

                Volatile.Write(ref snapshot, next);
            }
        }

        /// <summary>
        /// Discards the cached key material, forcing a recheck on the next lookup.
        /// </summary>
        public void Invalidate()
        {
            lock (publishLock)
            {
                // With nothing cached, only the generation changes, which marks any load in flight
                // for an immediate recheck.
                generation++;

                var current = snapshot;
                if (current != null)
                {
                    Volatile.Write(ref snapshot, current with { NextRecheck = DateTimeOffset.MinValue });
                }
            }
        }

        private sealed record Snapshot(object Identity, InstanceSignatureCertificateKeyMaterial Value, DateTimeOffset NextRecheck);
    }
}
