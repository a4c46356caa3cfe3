/*
 * Registers Google Cloud Storage support on a blob storage builder: it optionally configures
 * GcpBlobStorageOptions, adds the named HttpClient that GcpBlobStorageProvider asks for in its raw
 * HTTP calls, and registers the provider factory under the "Gcp" provider type. It returns the
 * same builder so calls can be chained.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.BlobStorage.Gcp
{
    public static class GcpBlobStorageBuilderExtensions
    {
        public static IBlobStorageBuilder AddGoogleCloudStorage(this IBlobStorageBuilder blobStorageBuilder, Action<GcpBlobStorageOptions> setupAction=null)
        {
            if(setupAction != null)
            {
                blobStorageBuilder.Services.Configure(setupAction);
            }           
            // The client name must match the name used in GcpBlobStorageProvider.createHttpClient.
            // The base address set here is replaced on each created client when StorageApiUrl is
            // set.
            blobStorageBuilder.Services.AddHttpClient(nameof(GcpBlobStorageProvider), (serviceProvider, client) => {
                client.BaseAddress = new Uri(GcpBlobStorageConstants.StorageApiUrl);                                
            });
            blobStorageBuilder.AddProviderFactory<GcpBlobStorageOptions, GcpBlobStorageProviderFactory>(GcpBlobStorageProvider.ProviderType);
            return blobStorageBuilder;
        }

    }
}
