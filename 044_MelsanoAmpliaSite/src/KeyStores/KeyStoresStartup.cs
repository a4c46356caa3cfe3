using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Amplia.Site.KeyStores.Dinamo;
using Melsano.Amplia.Site.KeyStores.Kryptus;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Key store startup configuration
    /// </summary>
    public static class KeyStoresStartup
    {
        /// <summary>
        /// Adds key stores
        /// </summary>
        public static IServiceCollection AddKeyStores(this IServiceCollection services)
        {
            // The monitor is a singleton, so cluster state and the round-robin counter are shared
            // by every request.
            services.AddSingleton<IKeyStoreConfigurationProvider, KeyStoreConfigurationProvider>();
            services.AddSingleton<IKeyStoreClusterMonitor, KeyStoreClusterMonitor>();
            // Scoped, because each request resolves its own provider.
            services.AddScoped<IKeyStoreProvider, KeyStoreProvider>();

            // Azure Key Vault
            services.AddTransient<AzureKeyVaultStore>();

            // CAPI and CNG (only available on Windows)
            if (OperatingSystem.IsWindows())
            {
                // On other platforms these types are not registered, so resolving them fails.
                services.AddTransient<CapiKeyStore>();
                services.AddTransient<CngKeyStore>();
            }

            // PKCS#11
            services.AddTransient<Pkcs11KeyStore>();

            // Native (.NET)
            services.AddTransient<NativeKeyStore>();

            // Database
            services.AddTransient<DatabaseKeyStore>();

            // Dinamo
            services.AddTransient<DinamoKeyStore>();

            // Google Cloud KMS
            services.AddTransient<GoogleKmsKeyStore>();

            // Amazon KMS
            services.AddTransient<AmazonKmsKeyStore>();

            // Kryptus
            services.AddTransient<KryptusKeyStore>();

            return services;
        }
    }

}
