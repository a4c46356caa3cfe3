using Microsoft.AspNetCore.DataProtection;
using System;

namespace Melsano.Pki.BrazilTrustServices
{
    /// <summary>
    /// Static factory of <see cref="ITrustServicesManager"/> instances.
    /// </summary>
    public static class TrustServicesManagerFactory
    {
        /// <summary>
        /// Creates a new instance of <see cref="ITrustServicesManager"/>.
        /// </summary>
        /// <param name="options">Options to configure the manager.</param>
        /// <param name="dataProtectionProvider">The ASP.NET Core data protection provider used to protect sensitive session data.</param>
        /// <returns>A Trust Services Manager instance.</returns>
        [Obsolete("Get a ITrustServicesManager through dependency injection instead")]
        public static ITrustServicesManager Create(TrustServicesOptions options, IDataProtectionProvider dataProtectionProvider)
        {
            // Each call builds a separate manager with its own HTTP client cache.
            return new TrustServicesManager(options, dataProtectionProvider);
        }
    }
}
