using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage {
    /// <summary>
    /// Folders are chosen by a type parameter rather than a free string, so each implementation
    /// binds its own closed set of folders to physical locations. Blob names stay relative to the
    /// chosen folder.
    /// </summary>
    public interface IBlobStorage<TBlobStorageFolders> {
        /// <summary>
        /// Identifies this storage instance, for example when several are configured side by side.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Size unit for segmented uploads. A caller splitting a large file would cut it into
        /// pieces of this length before calling UploadSegmentAsync, so the segment count is the
        /// file length divided by this value, rounded up. For example, 250 bytes with a length of
        /// 100 gives 3 segments.
        /// </summary>
        int SegmentLength { get; }

        /// <summary>
        /// Get information about the blob (folder + name).
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <returns>The information about the blob.</returns>
        Task<BlobInfo> GetBlobInfoAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Get information about the blob (folder + name).
        /// </summary>
        /// <param name="blobBasicInfo">The blob basic information containg the folder, blob name and extension.</param>
        /// <returns>The information about the blob.</returns>
        Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo);

        /// <summary>
        /// Determines if the blob exists.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <returns>True is the blob exists, otherwise False.</returns>
        Task<bool> ExistsAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Open the blob content for reading. It fails if the blob doesn't exist.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <returns>A Stream where to 'read' the blob content.</returns>
        /// <exception cref="BlobNotFoundException" />
        Task<Stream> OpenReadAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Open the blob content for reading. It returns Stream.Null if the blob doesn't exist.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <returns>A Stream where to 'read' the blob content.</returns>
        Task<Stream> OpenReadIfExistsAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Open the blob content for writing. It's created if doesn't exist, else it's truncated.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <returns>A Stream where to 'write' the blob content.</returns>
        Task<Stream> OpenWriteAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Copy a blob to another blob.
        /// </summary>
        /// <param name="sourceFolder">The folder where the source blob is located.</param>
        /// <param name="sourceName">The source blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <param name="destFolder">The folder where the destination blob is located.</param>
        /// <param name="destName">The destionation blob name in the container relative to the destination folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        Task CopyAsync(
            TBlobStorageFolders sourceFolder, string sourceName,
            TBlobStorageFolders destFolder, string destName);

        /// <summary>
        /// Move a blob to another blob.
        /// </summary>
        /// <param name="sourceFolder">The folder where the source blob is located.</param>
        /// <param name="sourceName">The source blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <param name="destFolder">The folder where the destination blob is located.</param>
        /// <param name="destName">The destionation blob name in the container relative to the destination folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        Task MoveAsync(
            TBlobStorageFolders sourceFolder, string sourceName,
            TBlobStorageFolders destFolder, string destName);

        /// <summary>
        /// Delete a blob. It fails if the blob doesn't exist.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        /// <exception cref="BlobNotFoundException"/>
        Task DeleteAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Delete a blob if exists.
        /// </summary>
        /// <param name="folder">The folder where the blob is located.</param>
        /// <param name="blobName">The blob name in the container relative to the folder. It can include subfolders using the slash (or anti-slash) as separator.</param>
        Task DeleteIfExistsAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Reads the whole blob into memory, so it suits only blobs small enough to hold as one
        /// array. Like OpenReadAsync, it is meant for a blob that must exist.
        /// </summary>
        Task<byte[]> GetAsync(TBlobStorageFolders folder, string blobName);
        /// <summary>
        /// Counterpart of OpenReadIfExistsAsync. What a missing blob yields depends on the
        /// implementation.
        /// </summary>
        Task<byte[]> GetIfExistsAsync(TBlobStorageFolders folder, string blobName);
        /// <summary>
        /// Writes the stream content as the whole blob, in the same create-or-truncate way as
        /// OpenWriteAsync.
        /// </summary>
        Task PutAsync(TBlobStorageFolders folder, string blobName, Stream stream);
        Task PutAsync(TBlobStorageFolders folder, string blobName, byte[] content);
        
        /// <summary>
        /// Writes the stream and also returns the digest of the bytes written, so the content does
        /// not have to be read a second time to hash it. This overload leaves the choice of
        /// algorithm to the implementation.
        /// </summary>
        Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream);
        /// <summary>
        /// The digest in the returned BlobInfo is computed with the given algorithm, so callers
        /// comparing digests must use the same algorithm on both sides.
        /// </summary>
        Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm);
        /// <summary>
        /// Same as the stream overload, but the content is already fully in memory.
        /// </summary>
        Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content);
        Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm);

        /// <summary>
        /// Lists the blobs of one folder as BlobBasicInfo, which carries the folder, name and
        /// extension. These values can be passed straight back to GetBlobInfoAsync(BlobBasicInfo).
        /// </summary>
        Task<List<BlobBasicInfo>> ListFolderAsync(TBlobStorageFolders folder);

        /// <summary>
        /// Prepare a segmented upload. Then each segment can be uploaded by <see cref="UploadSegmentAsync" />.
        /// </summary>
        /// <returns>An ticket to be used in <see cref="UploadSegmentAsync" /> and <see cref="CompleteSegmentedUploadAsync(string, int)" />.</returns>
        Task<string> StartSegmentedUploadAsync(TBlobStorageFolders folder, string blobName);

        /// <summary>
        /// Upload a segment for an specified blob file.
        /// </summary>
        /// <param name="ticket">The ticket got from the preparation phase.</param>
        /// <param name="segmentNumber">It must begin by 1 and cannot exceed 50000.</param>
        /// <returns>The segment identifier.</returns>
        Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5);

        /// <summary>
        /// Complete a segmented upload. The blob file will be created by mergin all the uploaded segments.
        /// </summary>
        /// <param name="ticket">The ticket got from the preparation phase.</param>
        /// <param name="segmentCount">The number of segments that has been uploaded.</param>
        Task CompleteSegmentedUploadAsync(string ticket, int segmentCount);

        /// <summary>
        /// Complete a segmented upload. The blob file will be created by mergin all the uploaded segments.
        /// </summary>
        /// <param name="ticket">The ticket got from the preparation phase.</param>
        /// <param name="segmentIds">The ordered list of segment ids just as returned by method <see cref="UploadSegmentAsync" />.</param>
        Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds);

        /// <summary>
        /// Takes the ticket returned by StartSegmentedUploadAsync. The meaning and order of the two
        /// strings in the returned tuple are left to each implementation.
        /// </summary>
        Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket);
    }
}
