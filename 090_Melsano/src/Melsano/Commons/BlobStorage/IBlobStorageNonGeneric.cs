/*
 * Lets callers work with blob storage through folder names given as strings: reading, writing,
 * copying, moving, deleting and listing blobs, computing digests while writing, and segmented
 * uploads. StartSegmentedUploadAsync returns a ticket that UploadSegmentAsync,
 * CompleteSegmentedUploadAsync and GetSegmentedUploadInfoAsync then take.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Same operations as <see cref="IBlobStorage{TBlobStorageFolders}"/>, with folders named by plain strings.
    /// </summary>
    public interface IBlobStorage
    {
        string Name { get; }
        /// <summary>
        /// The segment size uploads are expected to use. The file system provider sets it to 4 MiB.
        /// </summary>
        int SegmentLength { get; }
        Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName);
        Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo);
        Task<bool> ExistsAsync(string folder, string blobName);
        Task<Stream> OpenReadAsync(string folder, string blobName);
        Task<Stream> OpenReadIfExistsAsync(string folder, string blobName);
        Task<Stream> OpenWriteAsync(string folder, string blobName);
        Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName);
        Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName);
        Task DeleteAsync(string folder, string blobName);
        Task DeleteIfExistsAsync(string folder, string blobName);
        /// <summary>
        /// Returns the blob's whole content as a byte array held in memory.
        /// </summary>
        Task<byte[]> GetAsync(string folder, string blobName);
        Task<byte[]> GetIfExistsAsync(string folder, string blobName);
        Task PutAsync(string folder, string blobName, Stream stream);
        Task PutAsync(string folder, string blobName, byte[] content);
        Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, Stream stream);
        Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm);
        Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, byte[] content);
        Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm);
        Task<List<BlobBasicInfo>> ListFolderAsync(string folder);
        Task<string> StartSegmentedUploadAsync(string folder, string blobName);
        /// <summary>
        /// segmentMD5 defaults to null, which in the file system provider skips the digest check.
        /// </summary>
        Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5 = null);
        /// <summary>
        /// Joins segments numbered 0 to segmentCount - 1. The other overload takes the ids that
        /// UploadSegmentAsync returned, in the order to join them.
        /// </summary>
        Task CompleteSegmentedUploadAsync(string ticket, int segmentCount);
        Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds);
        Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket);
    }
}
