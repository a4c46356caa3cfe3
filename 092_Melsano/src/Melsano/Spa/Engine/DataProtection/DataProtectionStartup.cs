/*
 * Registers data protection with keys persisted through the application's DbContext. It then
 * applies at most one way of encrypting those keys at rest, read from the General configuration
 * section. A certificate thumbprint takes precedence over a plain encryption key, which takes
 * precedence over a key file. EncryptedDataProtection is registered only when one of these is
 * applied, and DataProtectionConfigurator is always added.
 */
using Microsoft.AspNetCore.DataProtection;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.DataProtection
{
    public static class DataProtectionStartup
    {
        public static IServiceCollection AddEngineDataProtection<TAppDbContext,
                TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
                TApplicationKey, TAuthorizationData, TRootAuthorizationData,
                TEventTypes, TEntityTypes, TRoles, TRootRoles>(this IServiceCollection services,
            IConfiguration Configuration)
                where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
                        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes,
                        TRoles, TRootRoles>
                where TSubscription
                    : EngineSubscription, ISubscription
                where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
                where TUser : class, TAgent,
                        IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
                where TApplication : class, TAgent,
                        IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
                where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
                where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication,
                        TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
                where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
                where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()

        {
            var dataProtectionBuilder = services.AddDataProtection()
                .PersistKeysToDbContext<TAppDbContext>();


            // Encrypt keys at rest with some sort of secret known only by the app

            const string SECTION_NAME = "General";
            // A missing General section yields a new GeneralConfig, so the branches below see its
            // default values.
            var generalConfig = Configuration.GetSection(SECTION_NAME).Get<GeneralConfig>()
                        ?? new GeneralConfig();

            bool addEncryptedDataProtection = false;
            if (!string.IsNullOrEmpty(generalConfig.EncryptionCertThumb))
            {
                // Passing false accepts certificates that are not valid, such as self-signed ones.
                // The call throws InvalidOperationException here if neither certificate store
                // holds the thumbprint.
                dataProtectionBuilder.ProtectKeysWithCertificate(generalConfig.EncryptionCertThumb, false);

                addEncryptedDataProtection = true;
            }
            else if(!string.IsNullOrEmpty(generalConfig.EncryptionKey))
            {
                dataProtectionBuilder.ProtectKeysWithEncryptionKey(generalConfig.EncryptionKey);

                addEncryptedDataProtection = true;
            }
            else if (!string.IsNullOrEmpty(generalConfig.EncryptionKeyFile))
            {
                dataProtectionBuilder.ProtectKeysWithEncryptionKeyFile(generalConfig.EncryptionKeyFile);

                addEncryptedDataProtection = true;
            }

            // EncryptedDataProtection is registered only when key encryption is configured.
            // Otherwise GetService returns null for it and GetRequiredService throws.
            if (addEncryptedDataProtection)
                services.AddSingleton<EncryptedDataProtection>();


            // Added after AddDataProtection, so this configurator runs after configure actions
            // registered earlier for DataProtectionOptions and sees any discriminator they set.
            services.AddSingleton<IConfigureOptions<DataProtectionOptions>, DataProtectionConfigurator>();
            return services;
        }
    }
}
