/*
 * Hands out blob storages by service name. Each storage is built once per factory from a provider
 * of the configured type and then cached. Every provider created is remembered so that Dispose can
 * release it. The typed overload wraps the same cached storage.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Scoped: each service's provider is created once per scope and disposed with it.
    /// </summary>
    class BlobStorageFactory : IBlobStorageFactory, IDisposable
    {
        private readonly IServiceProvider services;
        private readonly BlobStorageProviderManager providerManager;
        private readonly IOptionsMonitor<BlobStorageOptions> options;
        private readonly IDataProtectionProvider dataProtectionProvider;
        /// <summary>
        /// Keyed by service name with the default comparer, so names are case-sensitive here.
        /// </summary>
        private readonly Dictionary<string, IBlobStorage> storages = new Dictionary<string, IBlobStorage>();
        /// <summary>
        /// Kept apart from the storages because only providers are disposed.
        /// </summary>
        private readonly List<IBlobStorageProvider> providers = new List<IBlobStorageProvider>();

        public BlobStorageFactory(IServiceProvider services, BlobStorageProviderManager providerManager,
            IOptionsMonitor<BlobStorageOptions> options, IDataProtectionProvider dataProtectionProvider)
        {
            this.services = services;
            this.providerManager = providerManager;
            this.options = options;
            this.dataProtectionProvider = dataProtectionProvider;
        }

        public IBlobStorage GetBlobStorage(string name = null)
        {
            // A null name selects the unnamed default service.
            name = name ?? Options.DefaultName;
            if (!this.storages.TryGetValue(name, out var storage))
            {
                // Throws when the service has no type or an unknown type. Nothing is cached then,
                // so a later call tries again.
                var provider = this.providerManager.CreateProvider(this.services, name, this.options.Get(name).Type);
                this.providers.Add(provider);
                storage = new BlobStorage(name, provider, this.dataProtectionProvider);
                this.storages[name] = storage;
            }
            return storage;
        }

        /// <summary>
        /// A new wrapper is made on each call, but every wrapper for one name shares the cached
        /// storage.
        /// </summary>
        public IBlobStorage<TBlobStorageFolders> GetBlobStorage<TBlobStorageFolders>(string name = null) =>
            new BlobStorage<TBlobStorageFolders>(this.GetBlobStorage(name));

        public void Dispose()
        {
            // Providers that don't implement IDisposable are skipped.
            foreach (var provider in this.providers)
                (provider as IDisposable)?.Dispose();
        }
    }
}
