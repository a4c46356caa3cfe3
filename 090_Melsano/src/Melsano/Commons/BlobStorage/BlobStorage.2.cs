/*
 * Adapts the string-folder IBlobStorage to a typed folder parameter: each folder value of type
 * TBlobStorageFolders is turned into its name with ToString and the call is forwarded to the
 * wrapped storage with the other arguments unchanged. Members that take no folder, such as the
 * segmented-upload ticket calls and the BlobBasicInfo overload, pass their arguments straight
 * through. No state is kept beyond the wrapped instance, and results, exceptions and tasks come
 * back exactly as the inner storage produces them.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// For an enum folder type, a value named Documents becomes the folder string "Documents"
    /// through ToString.
    /// </summary>
    class BlobStorage<TBlobStorageFolders>: IBlobStorage<TBlobStorageFolders>
    {
        /// <summary>
        /// The string-based storage that performs every operation; assigned once in the
        /// constructor.
        /// </summary>
        private readonly IBlobStorage blobStorage;

        public BlobStorage(IBlobStorage blobStorage)  => this.blobStorage = blobStorage;

        public string Name => this.blobStorage.Name;

        public int SegmentLength => this.blobStorage.SegmentLength;

        /// <summary>
        /// The info object already carries its folder as a string, so nothing is converted.
        /// </summary>
        public Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo) =>
            this.blobStorage.GetBlobInfoAsync(blobBasicInfo);

        /// <summary>
        /// Source and destination are converted separately, so they can be different folder values.
        /// </summary>
        public Task CopyAsync(TBlobStorageFolders sourceFolder, string sourceName, TBlobStorageFolders destFolder, string destName) => 
            this.blobStorage.CopyAsync(sourceFolder.ToString(), sourceName, destFolder.ToString(), destName);

        /// <summary>
        /// For a reference folder type, a null folder makes ToString throw NullReferenceException
        /// before the inner storage is called.
        /// </summary>
        public Task DeleteAsync(TBlobStorageFolders folder, string blobName) => 
            this.blobStorage.DeleteAsync(folder.ToString(), blobName);

        public Task DeleteIfExistsAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.DeleteIfExistsAsync(folder.ToString(), blobName);

        public Task<BlobInfo> GetBlobInfoAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.GetBlobInfoAsync(folder.ToString(), blobName);

        public Task<bool> ExistsAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.ExistsAsync(folder.ToString(), blobName);

        /// <summary>
        /// The returned entries carry folder names as strings, not as TBlobStorageFolders values.
        /// </summary>
        public Task<List<BlobBasicInfo>> ListFolderAsync(TBlobStorageFolders folder) =>
            this.blobStorage.ListFolderAsync(folder.ToString());

        public Task MoveAsync(TBlobStorageFolders sourceFolder, string sourceName, TBlobStorageFolders destFolder, string destName) =>
            this.blobStorage.MoveAsync(sourceFolder.ToString(), sourceName, destFolder.ToString(), destName);

        public Task<Stream> OpenReadAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.OpenReadAsync(folder.ToString(), blobName);

        public Task<Stream> OpenReadIfExistsAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.OpenReadIfExistsAsync(folder.ToString(), blobName);

        public Task<Stream> OpenWriteAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.OpenWriteAsync(folder.ToString(), blobName);

        public Task<byte[]> GetAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.GetAsync(folder.ToString(), blobName);

        public Task<byte[]> GetIfExistsAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.GetIfExistsAsync(folder.ToString(), blobName);

        public Task PutAsync(TBlobStorageFolders folder, string blobName, Stream stream) =>
            this.blobStorage.PutAsync(folder.ToString(), blobName, stream);

        public Task PutAsync(TBlobStorageFolders folder, string blobName, byte[] content) => 
            this.blobStorage.PutAsync(folder.ToString(), blobName, content);

        public Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream) =>
            this.blobStorage.PutAndComputeDigestAsync(folder.ToString(), blobName, stream);

        public Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm) =>
            this.blobStorage.PutAndComputeDigestAsync(folder.ToString(), blobName, stream, digestAlgorithm);

        public Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content) =>
            this.blobStorage.PutAndComputeDigestAsync(folder.ToString(), blobName, content);

        public Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm) =>
            this.blobStorage.PutAndComputeDigestAsync(folder.ToString(), blobName, content, digestAlgorithm);

        /// <summary>
        /// The ticket returned here is what the later segment calls take instead of a folder, so
        /// none of them convert anything.
        /// </summary>
        public Task<string> StartSegmentedUploadAsync(TBlobStorageFolders folder, string blobName) =>
            this.blobStorage.StartSegmentedUploadAsync(folder.ToString(), blobName);

        /// <summary>
        /// segmentMD5 defaults to null and is forwarded as given.
        /// </summary>
        public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5 = null) =>
            this.blobStorage.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);

        public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount) =>
            this.blobStorage.CompleteSegmentedUploadAsync(ticket, segmentCount);

        public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds) =>
            this.blobStorage.CompleteSegmentedUploadAsync(ticket, segmentIds);

        /// <summary>
        /// The folder comes back as a string; mapping it back to TBlobStorageFolders is left to the
        /// caller.
        /// </summary>
        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket) =>
            this.blobStorage.GetSegmentedUploadInfoAsync(ticket);
    }
}
