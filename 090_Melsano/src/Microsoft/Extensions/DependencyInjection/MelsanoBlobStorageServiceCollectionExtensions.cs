/*
 * Registers the blob storage services in a service collection and returns a builder for adding
 * providers and configuration. The provider manager is reused from an instance already registered
 * in the collection, so repeated calls share one manager. Untyped and typed IBlobStorage are
 * resolved per scope through IBlobStorageFactory.
 */
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MelsanoBlobStorageServiceCollectionExtensions
    {
        public static IBlobStorageBuilder AddBlobStorage<TBlobStorageFolders>(this IServiceCollection services, Action<BlobStorageOptions> setupAction = null)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));
            if (setupAction != null)
                services.Configure<BlobStorageOptions>(setupAction);

            var providerManager = getBlobStorageProviderManager(services);
            // Adds the manager only when none of that type is registered yet, so a second call
            // adds no duplicate.
            services.TryAddSingleton(providerManager);
            services.AddScoped<IBlobStorageFactory, BlobStorageFactory>();
            services.AddScoped<IBlobStorage>(svcs =>
                svcs.GetRequiredService<IBlobStorageFactory>().GetBlobStorage());
            // Registered for the folder type given to this call; calling with two folder types
            // registers both.
            services.AddScoped<IBlobStorage<TBlobStorageFolders>>(svcs =>
                svcs.GetRequiredService<IBlobStorageFactory>().GetBlobStorage<TBlobStorageFolders>());
            services.AddSingleton<IBlobStorageResourceManager, BlobStorageResourceManager>();

            services.AddScoped<IBlobStorageManager, BlobStorageManager>();

            return new BlobStorageBuilder(services, providerManager);
        }

        private static BlobStorageProviderManager getBlobStorageProviderManager(IServiceCollection services)
        {
            var providerManager = getServiceFromCollection<BlobStorageProviderManager>(services);
            if (providerManager == null)
                providerManager = new BlobStorageProviderManager();
            return providerManager;
        }

        /// <summary>
        /// Takes the last descriptor of that type and returns its instance; a descriptor registered
        /// by type or factory has no instance and yields null, so a new manager is created.
        /// </summary>
        private static T getServiceFromCollection<T>(IServiceCollection services) =>
            (T)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
    }
}
