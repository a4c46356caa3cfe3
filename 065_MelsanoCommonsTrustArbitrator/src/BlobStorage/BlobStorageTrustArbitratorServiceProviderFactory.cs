/*
 * Builds blob storage providers by pairing the options given for a name with a service obtained
 * for that same name from the service factory.
 */
namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents the BlobStorage TrustArbitrator Service Provider Factory
    /// </summary>
    internal class BlobStorageTrustArbitratorServiceProviderFactory : ITrustArbitratorServiceProviderFactory<BlobStorageTrustArbitratorOptions>
    {
        private readonly IBlobStorageTrustArbitratorServiceFactory blobStorageTrustArbitratorServiceFactory;

        public BlobStorageTrustArbitratorServiceProviderFactory(IBlobStorageTrustArbitratorServiceFactory blobStorageTrustArbitratorServiceFactory)
        {
            this.blobStorageTrustArbitratorServiceFactory = blobStorageTrustArbitratorServiceFactory;
        }
        /// <summary>
        /// The given options supply the blob name, and the service resolved by name supplies the
        /// folder; a null name throws inside the service factory.
        /// </summary>
        public ITrustArbitratorServiceProvider CreateProvider(string name, BlobStorageTrustArbitratorOptions options) =>
            new BlobStorageTrustArbitratorServiceProvider(new Microsoft.Extensions.Options.OptionsWrapper<BlobStorageTrustArbitratorOptions>(options), this.blobStorageTrustArbitratorServiceFactory.GetBlobStorageTrustArbitratorService(name));
    }
}
