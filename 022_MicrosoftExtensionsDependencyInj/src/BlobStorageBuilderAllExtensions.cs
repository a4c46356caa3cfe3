using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Azure;
using Melsano.Commons.BlobStorage.AwsS3;

using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extensions for the blob storage builder, to add all blob storage providers.
    /// </summary>
    public static class BlobStorageBuilderAllExtensions
    {
        /// <summary>
        /// Adds all three (3) blob storage providers to the blob storage builder.
        /// </summary>
        public static IBlobStorageBuilder AddAllProviders(this IBlobStorageBuilder blobStorageBuilder)
        {
            // Adds the file system, Azure, then AWS S3 providers to the same builder, in that
            // order.
            blobStorageBuilder.AddFileSystem();
            blobStorageBuilder.AddAzure();
            blobStorageBuilder.AddAwsS3();

            // Returns the passed builder so calls can be chained.
            return blobStorageBuilder;
        }
    }
}
