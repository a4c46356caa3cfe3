/*
 * Holds the service collection and the shared provider manager so extension methods can register
 * providers and configuration against both.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.BlobStorage
{
    class BlobStorageBuilder: IBlobStorageBuilder
    {
        public IServiceCollection Services { get; }
        public BlobStorageProviderManager ProviderManager { get; }

        public BlobStorageBuilder(IServiceCollection services, BlobStorageProviderManager providerManager)
        {
            this.Services = services;
            this.ProviderManager = providerManager;
        }
    }
}
