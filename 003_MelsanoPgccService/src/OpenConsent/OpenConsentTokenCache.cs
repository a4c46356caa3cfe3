using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService.OpenConsent
{
    /// <summary>Cache of OpenConsent access tokens, one token per authentication credentials (environment, CNPJ and secret)</summary>
    /// <remarks>
    /// OpenConsent limits the issue of access tokens (authentication requests) per minute, so the same token is reused
    /// until it is close to expiring (<c>expires_in</c>) and concurrent requests share a single authentication
    /// </remarks>
    internal class OpenConsentTokenCache
    {
        /// <summary>
        /// Entries are never removed. There is one entry per key for the cache's lifetime.
        /// </summary>
        private readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        /// <summary>Gets a valid access token, authenticating when needed</summary>
        /// <param name="key">Cache key</param>
        /// <param name="login">Authentication callback</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Access token</returns>
        public async Task<string> GetTokenAsync(string key, Func<CancellationToken, Task<OpenConsentAccessToken>> login, CancellationToken cancellationToken)
        {
            // Under contention the factory may build an extra Entry, but only one is stored and
            // returned to every caller.
            var entry = entries.GetOrAdd(key, _ => new Entry());

            // Lock-free fast path. Volatile.Read pairs with the Volatile.Write below, so a
            // published token is seen fully built.
            var current = Volatile.Read(ref entry.Current);
            if (current?.IsUsable == true)
            {
                return current.Value;
            }

            // The wait is outside the try, so a cancelled wait never releases a semaphore it did
            // not take.
            await entry.Lock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Recheck the token - another concurrent request may have authenticated while waiting
                current = Volatile.Read(ref entry.Current);
                if (current?.IsUsable == true)
                {
                    return current.Value;
                }

                // Exceptions are not cached, so a failed authentication doesn't block new attempts
                var token = await login(cancellationToken).ConfigureAwait(false);
                // The cache expiry is the time after login plus the lifetime. With a zero lifetime
                // the token is stored but is never reused.
                Volatile.Write(ref entry.Current, new CachedToken(token.Value, DateTimeOffset.UtcNow + token.Lifetime));
                return token.Value;
            }
            finally
            {
                // Released in finally, so a failed or cancelled login does not keep later callers
                // waiting.
                entry.Lock.Release();
            }
        }

        /// <summary>Invalidates a cached access token, when it was the token used by a rejected request</summary>
        /// <param name="key">Cache key</param>
        /// <param name="token">Access token that was rejected</param>
        public void Invalidate(string key, string token)
        {
            // No entry means no token was ever cached for this key, so there is nothing to remove.
            if (!entries.TryGetValue(key, out var entry))
            {
                return;
            }

            // Only removes the invalid token (and not another one that was already issued concurrently)
            var current = Volatile.Read(ref entry.Current);
            if (current?.Value == token)
            {
                // The compare-exchange leaves a newer token in place if another thread replaced
                // Current after the read.
                Interlocked.CompareExchange(ref entry.Current, null, current);
            }
        }

        /// <summary>Cached access token</summary>
        private sealed class CachedToken
        {
            /// <summary>
            /// Class constructor
            /// </summary>
            /// <param name="value">Token value</param>
            /// <param name="refreshAt">Date and time (UTC) from which the token should no longer be used</param>
            public CachedToken(string value, DateTimeOffset refreshAt)
            {
                Value = value;
                RefreshAt = refreshAt;
            }

            /// <summary>Token value</summary>
            public string Value { get; }

            /// <summary>Date and time (UTC) from which the token should no longer be used</summary>
            public DateTimeOffset RefreshAt { get; }

            /// <summary>True when the token is still valid and above the renewal margin</summary>
            public bool IsUsable => DateTimeOffset.UtcNow < RefreshAt;
        }

        /// <summary>Cache entry (token + lock shared by the concurrent authentications)</summary>
        private sealed class Entry
        {
            /// <summary>Lock to authenticate only once at a time</summary>
            public SemaphoreSlim Lock { get; } = new SemaphoreSlim(1, 1);

            /// <summary>Current cached token</summary>
            public CachedToken Current;
        }
    }
}
