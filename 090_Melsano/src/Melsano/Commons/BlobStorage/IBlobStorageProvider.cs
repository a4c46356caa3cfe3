using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// A storage back end (file system, Azure, S3, database ...). <see cref="BlobStorage"/> wraps it for the application.
    /// </summary>
    public interface IBlobStorageProvider
    {
        int SegmentLength { get; }

        /// <summary>
        /// True when <see cref="PutAsync"/> takes a whole stream; otherwise content is copied into <see cref="OpenWriteAsync"/>.
        /// </summary>
        bool CanPut { get; }

        Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName);
        Task DeleteAsync(string folder, string blobName);
        Task DeleteIfExistsAsync(string folder, string blobName);
        Task<bool> ExistsAsync(string folder, string blobName);
        Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName);
        Task<List<BlobBasicInfo>> ListFolderAsync(string folder);
        Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName);
        Task<Stream> OpenReadAsync(string folder, string blobName);
        Task<Stream> OpenReadIfExistsAsync(string folder, string blobName);
        Task<Stream> OpenWriteAsync(string folder, string blobName);
        Task PutAsync(string folder, string blobName, Stream stream);
        Task<string> StartSegmentedUploadAsync(string folder, string blobName);
        Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5);
        Task CompleteSegmentedUploadAsync(string ticket, int segmentCount);
        Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds);
        Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket);
    }

    /// <summary>
    /// A provider that needs to be initialized (e.g. migrated) and cleaned up from time to time, see <see cref="IBlobStorageManager"/>.
    /// </summary>
    public interface IBlobStorageManagedProvider : IBlobStorageProvider, IDisposable
    {
        Task InitializeAsync();
        Task CleanupAsync(CancellationToken ct);
    }

    /// <summary>
    /// Creates the provider of one named blob storage service from that service's options.
    /// </summary>
    public interface IBlobStorageProviderFactory<TProviderOptions>
    {
        IBlobStorageProvider CreateProvider(string name, TProviderOptions options);
    }
}
