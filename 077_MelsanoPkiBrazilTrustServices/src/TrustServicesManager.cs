/*
 * Supplies what BaseTrustServicesManager's abstract hooks ask for: one cached HttpClient per name,
 * the options the manager was built with, logging through PkiConfig.Logger, and protection of byte
 * payloads with ASP.NET Core data protection keyed by a purpose string.
 */
using Microsoft.AspNetCore.DataProtection;
using System;
using System.Collections.Concurrent;
using System.Net.Http;

namespace Melsano.Pki.BrazilTrustServices
{
    internal class TrustServicesManager : BaseTrustServicesManager
    {
        private readonly TrustServicesOptions options;
        private readonly IDataProtectionProvider dataProtectionProvider;
        /// <summary>
        /// Private and shared across calls and threads, so each client created here lives as long
        /// as this manager does.
        /// </summary>
        private readonly ConcurrentDictionary<string, HttpClient> httpClients = new ConcurrentDictionary<string, HttpClient>();

        public TrustServicesManager(TrustServicesOptions options, IDataProtectionProvider dataProtectionProvider)
        {
            this.options = options;
            this.dataProtectionProvider = dataProtectionProvider;
        }

        protected override HttpClient GetHttpClient(string name)
        {
            // Under a race GetOrAdd may run the factory more than once, but only one client per
            // name is stored and returned to every caller.
            return httpClients.GetOrAdd(name, _ =>
            {
                return new HttpClient(new HttpClientHandler { Proxy = PkiConfig.WebProxy });
            });
        }

        protected override TrustServicesOptions GetOptions()
        {
            return options;
        }

        protected override void Log(LogLevels level, string message, Exception exception, Guid? correlationId)
        {
            // When a correlation id is given it goes in square brackets before the message, and
            // with no logger configured nothing is written.
            PkiConfig.Logger?.Log(level,
                correlationId.HasValue ? $"[{correlationId}] {message}" : message,
                GetType().FullName);
        }

        /// <summary>
        /// The same purpose string must be passed to Unprotect, because data protected under one
        /// purpose fails to unprotect under another.
        /// </summary>
        protected override byte[] Protect(byte[] plaintext, string purpose)
        {
            return dataProtectionProvider.CreateProtector(purpose).Protect(plaintext);
        }

        protected override byte[] Unprotect(byte[] protectedData, string purpose)
        {
            return dataProtectionProvider.CreateProtector(purpose).Unprotect(protectedData);
        }
    }
}
