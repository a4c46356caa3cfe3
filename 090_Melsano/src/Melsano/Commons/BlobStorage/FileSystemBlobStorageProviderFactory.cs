/*
 * Creates file-system blob storage providers from their options, through the generic provider
 * factory interface.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.BlobStorage
{
    internal class FileSystemBlobStorageProviderFactory : IBlobStorageProviderFactory<FileSystemBlobStorageOptions>
    {
        private readonly ILogger<FileSystemBlobStorageProvider> logger;

        public FileSystemBlobStorageProviderFactory(ILogger<FileSystemBlobStorageProvider> logger)
        {
            this.logger = logger;
        }

        public IBlobStorageProvider CreateProvider(string name, FileSystemBlobStorageOptions options)
        {
            // Each call builds a new provider, and every provider shares the one logger given to
            // this factory.
            return new FileSystemBlobStorageProvider(options, logger);
        }
    }
}
