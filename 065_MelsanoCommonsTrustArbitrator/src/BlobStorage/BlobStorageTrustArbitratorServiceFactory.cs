/*
 * Creates blob storage trust arbitrator services, each bound to one set of named options. The
 * parameterless overload picks the name from TrustArbitratorServicesOptions.DefaultService, or
 * Options.DefaultName if that is null, and delegates to the named overload. That overload resolves
 * the options from the snapshot and wraps them for the service.
 */
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents a factory of <see cref="IBlobStorageTrustArbitratorService"/>
    /// </summary>
    internal class BlobStorageTrustArbitratorServiceFactory : IBlobStorageTrustArbitratorServiceFactory
    {
        private readonly IOptions<TrustArbitratorServicesOptions> servicesOptions;
        /// <summary>
        /// IOptionsSnapshot is resolved per scope, which is why the factory is registered as
        /// scoped.
        /// </summary>
        private readonly IOptionsSnapshot<BlobStorageTrustArbitratorOptions> optionsSnapshot;
        private readonly IBlobStorage blobStorage;

        public BlobStorageTrustArbitratorServiceFactory(IOptions<TrustArbitratorServicesOptions> servicesOptions, IOptionsSnapshot<BlobStorageTrustArbitratorOptions> optionsSnapshot, IBlobStorage blobStorage)
        {
            this.servicesOptions = servicesOptions;
            this.optionsSnapshot = optionsSnapshot;
            this.blobStorage = blobStorage;
        }

        public IBlobStorageTrustArbitratorService GetBlobStorageTrustArbitratorService()
            => GetBlobStorageTrustArbitratorService(servicesOptions.Value.DefaultService ?? Options.DefaultName);

        public IBlobStorageTrustArbitratorService GetBlobStorageTrustArbitratorService(string name)
        {
            // A null name throws instead of falling back to the default; a name with no
            // configuration still yields options with default values, such as the folder
            // "trustarbitrators".
            var options = optionsSnapshot.Get(name ?? throw new ArgumentNullException(nameof(name)));

            // OptionsWrapper turns the resolved named options back into the IOptions form that the
            // service constructor expects.
            return new BlobStorageTrustArbitratorService(blobStorage, new OptionsWrapper<BlobStorageTrustArbitratorOptions>(options));
        }
    }
}
