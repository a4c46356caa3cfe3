namespace Melsano.Signer.Site.Services;

using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;

/// <summary>
/// Used to control requests rate.
/// </summary>
public class ThrottlingService {

    #region Fields

    /// <summary>
    /// One gate shared by all keys of this instance, so the read, increment and write of a count
    /// never interleave between requests; it does not span other processes.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new(1, 1);
    private readonly IMemoryCache memoryCache;
    private readonly Microsoft.Extensions.Options.IOptions<ThrottlingConfig> throttleConfig;
    private readonly ILogger<ThrottlingService> logger;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Creates a new instance of <see cref="ThrottlingService"/> class.
    /// </summary>
    public ThrottlingService(
                        IMemoryCache memoryCache,
                        Microsoft.Extensions.Options.IOptions<ThrottlingConfig> throttleConfig,
                        ILogger<ThrottlingService> logger) {
        this.memoryCache = memoryCache;
        this.throttleConfig = throttleConfig;
        this.logger = logger;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Checks request count and update a request count.
    /// </summary>
    /// <returns>true, if count is higher.</returns>
    private bool checkAndUpdateCount(string key, ThrottlingParameters parameters) {
        // Counts expire a fixed interval after the first request of a window, e.g. Limit 10 and 60
        // seconds allows ten requests and blocks the eleventh until the entry is gone.
        TimeSpan interval = TimeSpan.FromSeconds(parameters.IntervalInSeconds);
        semaphore.Wait();
        try {
            int reqs = memoryCache.GetOrCreate(key, entry => {
                entry.AbsoluteExpirationRelativeToNow = interval;
                return 0;
            });

            // Once the limit is passed the count is not written back, so blocked requests do not
            // extend or grow the window.
            reqs++;
            if (reqs <= parameters.Limit) {
                // Rewriting the entry restarts its expiry, so a steady stream of allowed requests
                // keeps the window open longer than the interval.
                memoryCache.Set(key, reqs, interval);
                return false;
            }
        } finally {
            semaphore.Release();
        }

        return true;
    }

    /// <summary>
    /// Checks if a given IP should be blocked to access given ip to any controller method.
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <param name="prefix"></param>
    /// <param name="policy"></param>
    /// <param name="parameters"></param>
    /// <exception cref="TooManyRequestsException"></exception>
    private void checkIfShouldBeBlocked(string ipAddress, string prefix, string? policy, ThrottlingParameters parameters) {
        // A disabled policy never counts or blocks.
        if (!parameters.Enabled) {
            return;
        }

        string key = prefix + "-" + ipAddress;
        if (checkAndUpdateCount(key, parameters)) {
            // The address goes into the log only when sensitive-data logging is switched on.
            string? ipLogSuffix = throttleConfig.Value.EnableSensitiveDataLogging ? " (" + ipAddress + ")" : string.Empty;
            logger.LogDebug($"IP{ipLogSuffix} blocked by {policy} policy");
            throw new TooManyRequestsException();
        }
    }

    /// <summary>
    /// Protects document key query operation from brute force.
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <exception cref="TooManyRequestsException"></exception>
    public void ProtectDocumentKeyQuery(string ipAddress) {
        ThrottlingConfig throttleConfig = this.throttleConfig.Value;
        checkIfShouldBeBlocked(ipAddress, "DKQ", "DocumentKeyThrottling", throttleConfig.DocumentKeyThrottling);
    }
    #endregion Methods
}
