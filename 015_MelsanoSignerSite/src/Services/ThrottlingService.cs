/*
 * Applies fixed-window rate limiting per client IP address using the in-memory cache. Each
 * protected operation builds a key from a prefix and the IP, then counts requests in a window that
 * expires a set time after the window's first request. Once the count exceeds the configured
 * limit, it throws TooManyRequestsException. The IP appears in the block log only when sensitive
 * data logging is enabled.
 */
using System;
using System.Threading;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services
{
	public class ThrottlingService
	{
		private readonly SemaphoreSlim semaphore = new(1, 1);

		private readonly IMemoryCache memoryCache;
		private readonly IOptions<ThrottlingConfig> throttleConfig;
		private readonly ILogger<ThrottlingService> logger;
		
		public ThrottlingService(IMemoryCache memoryCache, IOptions<ThrottlingConfig> throttleConfig, ILogger<ThrottlingService> logger)
		{
			this.memoryCache = memoryCache;
			this.throttleConfig = throttleConfig;
			this.logger = logger;
		}

		private bool checkAndUpdateCount(string key, ThrottlingParameters parameters)
		{
			var interval = TimeSpan.FromSeconds(parameters.IntervalInSeconds);

			// The semaphore makes fetch, create and increment one atomic step across threads using
			// this instance. Without it, two concurrent requests could each create a window or
			// lose an increment.
			this.semaphore.Wait();

			try {
				var window = this.memoryCache.GetOrCreate(key, (entry) =>
				{
					entry.AbsoluteExpirationRelativeToNow = interval;
					return new RequestWindow();
				});

				// Blocked requests still raise the count. With a Limit of 3, requests 1 to 3 in a
				// window pass, and the 4th and later throw until the entry expires and a new
				// window starts from 0.
				window.Count++;

				return window.Count > parameters.Limit;
			}
			finally {
				this.semaphore.Release();
			}
		}

		private void checkIfShouldBeBlocked(string ipAddress, string prefix, string policy, ThrottlingParameters parameters)
		{
			if (!parameters.Enabled)
				return;

			var key = prefix + "-" + ipAddress;
			bool shouldBlock = this.checkAndUpdateCount(key, parameters);

			if (shouldBlock) {
				string ipInfo = this.throttleConfig.Value.EnableSensitiveDataLogging ? " (" + ipAddress + ")" : string.Empty;
				this.logger.LogDebug($"IP{ipInfo} blocked by {policy} policy");

				throw new TooManyRequestsException();
			}
		}

		public void ProtectDocumentKeyQuery(string ipAddress)
		{
			this.checkIfShouldBeBlocked(ipAddress, "DKQ", nameof(this.throttleConfig.Value.DocumentKeyThrottling), this.throttleConfig.Value.DocumentKeyThrottling);
		}

		private sealed class RequestWindow
		{
			public int Count { get; set; }
		}
	}
}
