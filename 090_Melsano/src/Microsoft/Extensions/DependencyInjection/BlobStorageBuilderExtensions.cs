/*
 * Extension methods that fill an IBlobStorageBuilder: registering a provider factory under a type
 * name, binding storage options from a configuration section, and adding the file system provider.
 * Each returns the same builder so calls can be chained.
 */
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlobStorageBuilderExtensions
    {
        public static IBlobStorageBuilder AddProviderFactory<TProviderOptions, TProviderFactory>(
            this IBlobStorageBuilder builder,
            string providerType)
            where TProviderOptions : class, new()
            where TProviderFactory : class, IBlobStorageProviderFactory<TProviderOptions>
        {
            // Registration is delegated to the shared provider manager, which also receives the
            // service collection.
            builder.ProviderManager.AddProviderFactory<TProviderOptions, TProviderFactory>(builder.Services, providerType);
            return builder;
        }

        public static IBlobStorageBuilder Configure(this IBlobStorageBuilder builder,
            IConfigurationSection configurationSection)
        {
            // Both configurators are registered as instances wrapping the same section, so
            // services-level and per-storage options read from one place.
            builder.Services.AddSingleton<IConfigureOptions<BlobStorageServicesOptions>>(
                new BlobStorageServicesConfigurator(configurationSection));
            builder.Services.AddSingleton<IConfigureOptions<BlobStorageOptions>>(
                new BlobStorageConfigurator(configurationSection));
            builder.ProviderManager.Configure(builder.Services, configurationSection);
            return builder;
        }

        /// <summary>
        /// Adds a provider for blob storage on a local or networked file system
        /// </summary>
        public static IBlobStorageBuilder AddFileSystem(this IBlobStorageBuilder builder, Action<FileSystemBlobStorageOptions> setupAction = null)
        {
            if (setupAction != null)
                builder.Services.Configure(setupAction);
            // Registered under the type name "FileSystem"; BlobStorageConfigurator gives a section
            // named FileSystem with no Type that same type name.
            builder.AddProviderFactory<FileSystemBlobStorageOptions, FileSystemBlobStorageProviderFactory>("FileSystem");
            return builder;
        }
    }
}
