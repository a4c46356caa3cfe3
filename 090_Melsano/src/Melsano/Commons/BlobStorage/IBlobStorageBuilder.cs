using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Returned by AddBlobStorage; the providers' extension methods (AddFileSystem, AddAzure, AddAwsS3 ...) hang on it.
    /// </summary>
    public interface IBlobStorageBuilder
    {
        IServiceCollection Services { get; }
        BlobStorageProviderManager ProviderManager { get; }
    }
}
