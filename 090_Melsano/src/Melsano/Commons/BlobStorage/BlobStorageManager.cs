/*
 * Runs maintenance over every configured blob storage service. The default service counts only
 * when it has a provider type, followed by each name in NamedServices. For each service a
 * short-lived provider is created from its options. Only providers that implement
 * IBlobStorageManagedProvider are initialized or cleaned up, and every provider is disposed
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// The services are the default one (when it has a provider type) and the named ones.
    /// </summary>
    class BlobStorageManager : IBlobStorageManager
    {
        private readonly IServiceProvider services;
        private readonly BlobStorageProviderManager providerManager;
        private readonly IOptionsMonitor<BlobStorageOptions> options;
        private readonly IOptions<BlobStorageServicesOptions> servicesOptions;

        public BlobStorageManager(IServiceProvider services, BlobStorageProviderManager providerManager,
            IOptionsMonitor<BlobStorageOptions> options, IOptions<BlobStorageServicesOptions> servicesOptions)
        {
            this.services = services;
            this.providerManager = providerManager;
            this.options = options;
            this.servicesOptions = servicesOptions;
        }

        /// <summary>
        /// Creates and disposes every provider just to test its type. It throws if any named
        /// service lacks a known type.
        /// </summary>
        public bool AnyServiceRequiresCleanup
        {
            get
            {
                var any = false;
                foreach (var name in this.getServiceNames())
                {
                    var provider = this.providerManager.CreateProvider(this.services, name, this.options.Get(name).Type);
                    // There is no early exit, so every provider is created and disposed even after
                    // a match.
                    any |= provider is IBlobStorageManagedProvider;
                    (provider as IDisposable)?.Dispose();
                }
                return any;
            }
        }

        public Task InitializeAllServicesAsync() => this.runOnManagedProvidersAsync(p => p.InitializeAsync());

        public Task CleanupAllServicesAsync(CancellationToken ct) => this.runOnManagedProvidersAsync(p => p.CleanupAsync(ct));

        /// <summary>
        /// Lazy sequence: options are read each time it is enumerated. A null NamedServices list
        /// yields only the default service, or nothing at all.
        /// </summary>
        private IEnumerable<string> getServiceNames()
        {
            if (!string.IsNullOrEmpty(this.options.Get(Options.DefaultName).Type))
                yield return Options.DefaultName;
            foreach (var name in this.servicesOptions.Value.NamedServices ?? new List<string>())
                yield return name;
        }

        /// <summary>
        /// One service after another; each provider lives only for its one action.
        /// </summary>
        private async Task runOnManagedProvidersAsync(Func<IBlobStorageManagedProvider, Task> action)
        {
            // The services run sequentially. An exception stops the remaining services, but
            // finally still disposes the current provider.
            foreach (var name in this.getServiceNames())
            {
                var provider = this.providerManager.CreateProvider(this.services, name, this.options.Get(name).Type);
                try
                {
                    if (provider is IBlobStorageManagedProvider managed)
                        await action(managed);
                }
                finally
                {
                    (provider as IDisposable)?.Dispose();
                }
            }
        }
    }
}
