/*
 * Creates a provider for each named storage configuration: the S3 client comes from the shared
 * AmazonS3ClientFactory, cached by name, while the options are wrapped so the provider sees
 * exactly the options passed in.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.AwsS3
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class AwsS3BlobStorageProviderFactory : IBlobStorageProviderFactory<AwsS3BlobStorageOptions>
    {
        private readonly ILogger<AwsS3BlobStorageProvider> logger;
        private readonly IBlobStorageResourceManager resourceManager;
        private readonly AmazonS3ClientFactory amazonS3ClientFactory;

        public AwsS3BlobStorageProviderFactory(
            ILogger<AwsS3BlobStorageProvider> logger,
            IBlobStorageResourceManager resourceManager,
            AmazonS3ClientFactory amazonS3ClientFactory)
        {
            this.logger = logger;
            this.resourceManager = resourceManager;
            this.amazonS3ClientFactory = amazonS3ClientFactory;
        }

        public IBlobStorageProvider CreateProvider(string name, AwsS3BlobStorageOptions options)
        {
            // Reusing a name returns the client built on its first call, even if these options
            // differ; each call still returns a new provider.
            var amazonS3 = amazonS3ClientFactory.GetOrCreate(name, options);

            return new AwsS3BlobStorageProvider(
                logger,
                new OptionsWrapper<AwsS3BlobStorageOptions>(options),
                amazonS3,
                resourceManager);
        }
    }
}
