using System;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.BlobStorage.AwsS3
{
    public static class BlobStorageBuilderAzureExtensions
    {
        /// <summary>
        /// Adds a AWS S3 BlobStorage provider to the builder.
        /// </summary>
        /// <param name="blobStorageBuilder">The blob storage builder being constructed.</param>
        /// <param name="setupAction">Configuration action to setup settings for the S3 subsystem.</param>
        /// <returns>The fluent interface.</returns>
        public static IBlobStorageBuilder AddAwsS3(
            this IBlobStorageBuilder blobStorageBuilder,
            Action<AwsS3BlobStorageOptions> setupAction = null)
        {
            // Configures the default unnamed options only when an action is given; omitting it
            // leaves options to other configuration.
            if (setupAction != null) blobStorageBuilder.Services.Configure(setupAction);

            // Singleton so the client cache and the logging flag are shared across the whole
            // container.
            blobStorageBuilder.Services.AddSingleton<AmazonS3ClientFactory>();
            blobStorageBuilder.AddProviderFactory<AwsS3BlobStorageOptions, AwsS3BlobStorageProviderFactory>(AwsS3BlobStorageProvider.ProviderType);

            return blobStorageBuilder;
        }
    }
}
