/*
 * Implements BaseTrustServicesManager with ASP.NET Core services: options come from IOptions,
 * logging goes through ILogger, payloads are protected through data protection, and HTTP clients
 * come from IHttpClientFactory. Each distinct service name gets a numeric index that picks the
 * named client "PSC:{index}". Services keep separate clients up to Constants.MaxExpectedServices,
 * after which indexes are shared.
 */
using Melsano.Pki.BrazilTrustServices.Models;
using Melsano.Pki.Stores;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Melsano.Pki.BrazilTrustServices {
	internal class TrustServicesManagerService : BaseTrustServicesManager {

		private readonly IOptions<TrustServicesOptions> options;
		private readonly IHttpClientFactory httpClientFactory;
		private readonly ILogger<TrustServicesManagerService> logger;
		private readonly IDataProtectionProvider dataProtectionProvider;
		/// <summary>
		/// Maps each service name to its client index; entries are only ever added, and keys
		/// compare case-sensitively.
		/// </summary>
		private readonly Dictionary<string, int> serviceIndexes = new Dictionary<string, int>();

		public TrustServicesManagerService(IOptions<TrustServicesOptions> options, IHttpClientFactory httpClientFactory, ILogger<TrustServicesManagerService> logger, IDataProtectionProvider dataProtectionProvider) {
			this.options = options;
			this.httpClientFactory = httpClientFactory;
			this.logger = logger;
			this.dataProtectionProvider = dataProtectionProvider;
		}

		protected override HttpClient GetHttpClient(string name) {

			int serviceIndex;
			// The lookup and the add both run under the lock, as the dictionary must not be read while
			// another thread adds to it, and two threads never give the same new name two different
			// indexes.
			lock (serviceIndexes) {
				if (!serviceIndexes.TryGetValue(name, out serviceIndex)) {
					// The next index is the number of names seen so far, so the first name gets 0,
					// the second 1, and so on.
					serviceIndex = serviceIndexes.Count;
					if (serviceIndex < Constants.MaxExpectedServices) {
						logger.LogInformation("Service '{TrustServiceName}' assigned to index {TrustServiceIndex}", name, serviceIndex);
					} else {
						// Past the limit, indexes wrap around: with a limit of 10, the eleventh
						// name (count 10) gets 10 % 10 = 0 and shares the first name's client.
						serviceIndex = serviceIndex % Constants.MaxExpectedServices;
						logger.LogWarning("Service '{TrustServiceName}' reusing index {TrustServiceIndex}", name, serviceIndex);
					}
					serviceIndexes.Add(name, serviceIndex);
				}
			}

			return httpClientFactory.CreateClient(InternalUtil.GetHttpClientName(serviceIndex));
		}

		protected override TrustServicesOptions GetOptions() {
			// Reads Value on every call instead of caching it here.
			return options.Value;
		}

		protected override void Log(LogLevels level, string message, Exception exception, Guid? correlationId) {
			if (correlationId != null) {
				logger.Log(castLogLevel(level), exception, "[{CorrelationId}] {Message}", correlationId, message);
			} else {
				logger.Log(castLogLevel(level), exception, message);
			}
		}

		/// <summary>
		/// Maps the manager's levels onto ILogger levels; any level not listed falls back to
		/// Information.
		/// </summary>
		private static Microsoft.Extensions.Logging.LogLevel castLogLevel(LogLevels level) {
			switch (level) {
				case LogLevels.Error:
					return Microsoft.Extensions.Logging.LogLevel.Error;
				case LogLevels.Warning:
					return Microsoft.Extensions.Logging.LogLevel.Warning;
				case LogLevels.Info:
					return Microsoft.Extensions.Logging.LogLevel.Information;
				case LogLevels.Trace:
					return Microsoft.Extensions.Logging.LogLevel.Trace;
				default:
					return Microsoft.Extensions.Logging.LogLevel.Information;
			}
		}

		protected override byte[] Protect(byte[] plaintext, string purpose) {
			// A protector is made on each call from the purpose string; data protected under one
			// purpose unprotects only under that same purpose, and otherwise Unprotect throws.
			var protector = dataProtectionProvider.CreateProtector(purpose);
			return protector.Protect(plaintext);
		}

		protected override byte[] Unprotect(byte[] protectedData, string purpose) {
			var protector = dataProtectionProvider.CreateProtector(purpose);
			return protector.Unprotect(protectedData);
		}

	}

}
