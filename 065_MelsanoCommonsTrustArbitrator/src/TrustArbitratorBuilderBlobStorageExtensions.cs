using Melsano.Commons.TrustArbitrator.BlobStorage;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Extension methods to configure TrustArbitrator via the BlobStorage provider
    /// </summary>
    public static class TrustArbitratorBuilderBlobStorageExtensions
    {
        /// <summary>
        /// Adds a BlobStorage remote service to the current TrustArbitrator services builder.
        /// BlobStorage uses a Blob to keep the content of the trust arbitrator service
        /// </summary>
        /// <returns>The services builder</returns>
        public static ITrustArbitratorServicesBuilder AddBlobStorage(this ITrustArbitratorServicesBuilder builder, Action<BlobStorageTrustArbitratorOptions> setupAction = null)
        {
            // Without a setup action no default-named options are configured here, and the blob
            // name must come from elsewhere before use.
            if (setupAction != null)
            {
                builder.Services.Configure(setupAction);
            }

            // Scoped because the factory depends on a scoped options snapshot.
            builder.Services.AddScoped<IBlobStorageTrustArbitratorServiceFactory, BlobStorageTrustArbitratorServiceFactory>();

            // Also exposes the default-named service directly, so callers can inject the service
            // without going through the factory.
            builder.Services.AddScoped(svcs =>
            {
                return svcs.GetRequiredService<IBlobStorageTrustArbitratorServiceFactory>().GetBlobStorageTrustArbitratorService();
            });

            builder.AddProviderFactory<BlobStorageTrustArbitratorOptions, BlobStorageTrustArbitratorServiceProviderFactory>(BlobStorageTrustArbitratorServiceProvider.ProviderType);

            return builder;
        }
    }
}
