/*
 * Registers ASP.NET Core data protection with keys persisted through AppDbContext, then reads the
 * General configuration section to encrypt those keys with a certificate thumbprint or a symmetric
 * key. When either is configured, an EncryptedDataProtection singleton is registered as a marker.
 */
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DataProtectionStartup
    {
        public static IServiceCollection AddCustomDataProtection(this IServiceCollection services, IConfiguration configuration)
        {
            var dataProtectionBuilder = services.AddDataProtection().PersistKeysToDbContext<AppDbContext>();

            var general = new AppGeneralConfig();
            configuration.Bind("General", general);

            var configuredEncryption = false;
            // The thumbprint wins when both settings are present, and the key is then ignored.
            if (!string.IsNullOrEmpty(general.EncryptionCertThumb))
            {
                // With validOnly false the custom resolver is used, which throws at startup if no
                // certificate with this thumbprint is in the CurrentUser or LocalMachine My store.
                dataProtectionBuilder.ProtectKeysWithCertificate(general.EncryptionCertThumb, validOnly: false);
                configuredEncryption = true;
            }
            else if (!string.IsNullOrEmpty(general.EncryptionKey))
            {
                dataProtectionBuilder.ProtectKeysWithEncryptionKey(general.EncryptionKey);
                configuredEncryption = true;
            }
            if (configuredEncryption)
            {
                services.AddSingleton<EncryptedDataProtection>();
            }

            return services;
        }
    }
}
