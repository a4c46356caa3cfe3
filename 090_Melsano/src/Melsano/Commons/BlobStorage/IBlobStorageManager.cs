using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Initializes and cleans up every configured blob storage service whose provider needs it (see <see cref="IBlobStorageManagedProvider"/>).
    /// </summary>
    public interface IBlobStorageManager
    {
        bool AnyServiceRequiresCleanup { get; }
        Task InitializeAllServicesAsync();
        Task CleanupAllServicesAsync(CancellationToken ct);
    }
}
