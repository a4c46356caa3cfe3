namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents a factory of <see cref="IBlobStorageTrustArbitratorService"/>
    /// </summary>
    public interface IBlobStorageTrustArbitratorServiceFactory
    {
        /// <summary>
        /// Gets an service using the default name to retrieve the options
        /// </summary>
        /// <returns>The <see cref="IBlobStorageTrustArbitratorService"/> instance</returns>
        IBlobStorageTrustArbitratorService GetBlobStorageTrustArbitratorService();

        /// <summary>
        /// Gets an service associated with the name
        /// </summary>
        /// <param name="name">The name of the options</param>
        /// <returns>The <see cref="IBlobStorageTrustArbitratorService"/> instance</returns>
        IBlobStorageTrustArbitratorService GetBlobStorageTrustArbitratorService(string name);
    }
}
