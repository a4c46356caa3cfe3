using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Site.Classes;
using System.Security.Cryptography;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Blob storage service.
/// </summary>
public class BlobStorage : IBlobStorage<BlobStorageFolders> {
    /// <summary>
    /// Every member forwards to this provider unchanged. This class adds no behaviour, so errors,
    /// null results and overwrite rules are those of the provider.
    /// </summary>
    private readonly IBlobStorage<BlobStorageFolders> provider;

    /// <summary>
    /// Gets the length (in bytes) of the segment blobs. For some cloud providers, this
    /// value may not be configurable, in which case this property will return that constant value.
    /// </summary>
    /// <returns>The length (in bytes) of the segment blobs.</returns>
    public int SegmentLength {
        get {
            // This is the size a segment uploaded through UploadSegmentAsync is expected to have.
            return provider.SegmentLength;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BlobStorage"/> class.
    /// </summary>
    /// <param name="provider">The underlying service provider.</param>
    public BlobStorage(IBlobStorage<BlobStorageFolders> provider) {
        this.provider = provider;
    }

    /// <summary>
    /// Gets a friendly string indentifying the storage service.
    /// </summary>
    /// <returns>A string to identify the service.</returns>
    /// <remarks>
    /// This string is meant to be displayed to the users. It includes the name of the
    /// cloud provider and the path used to actually store the files. 
    /// </remarks>
    public string Name {
        get {
            return provider.Name;
        }
    }

    /// <summary>
    /// Gets information about a blob.
    /// </summary>
    /// <param name="folder">The blob's folder.</param>
    /// <param name="blobName">The name of the blob within the folder.</param>
    /// <returns>Information about the blob.</returns>
    public Task<BlobInfo> GetBlobInfoAsync(BlobStorageFolders folder, string blobName) {
        return provider.GetBlobInfoAsync(folder, blobName);
    }

    /// <summary>
    /// Opens a blob for reading. This method throws an exception if the blob doesn't exist.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>The stream to read.</returns>
    /// <exception cref="BlobNotFoundException">If the specified blob could not be found.</exception>
    public Task<Stream> OpenReadAsync(BlobStorageFolders folder, string blobName) {
        // Throws when the blob is missing. Use OpenReadIfExistsAsync where absence is expected.
        return provider.OpenReadAsync(folder, blobName);
    }

    /// <summary>
    /// Opens a blob for reading if it exists. This method returns null if the blob doesn't exist.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>The stream to read, or null.</returns>
    public Task<Stream?> OpenReadIfExistsAsync(BlobStorageFolders folder, string blobName) {
        // Yields null rather than throwing when the blob is missing.
        return provider.OpenReadIfExistsAsync(folder, blobName);
    }

    /// <summary>
    /// Opens a blob for writting. The blob is created of overwritten.
    /// </summary>
    /// <param name="folder">The folder where the blob is.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>The stream to write.</returns>
    public Task<Stream> OpenWriteAsync(BlobStorageFolders folder, string blobName) {
        // Creates or overwrites the blob.
        return provider.OpenWriteAsync(folder, blobName);
    }

    /// <summary>
    /// Copies a blob from one location to another.
    /// </summary>
    /// <param name="sourceFolder">The folder where the source blob is located.</param>
    /// <param name="sourceName">The name of the blob in the source folder.</param>
    /// <param name="destFolder">The folder where the destination blob will be located.</param>
    /// <param name="destName">The name of the blob in the destination folder.</param>
    /// <returns>An awaitable task.</returns>
    /// <remarks>
    /// This operation blocks until the blob is copied.
    /// </remarks>
    public Task CopyAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName) {
        return provider.CopyAsync(sourceFolder, sourceName, destFolder, destName);
    }

    /// <summary>
    /// Moves a blob from one location to another.
    /// </summary>
    /// <param name="sourceFolder">The folder where the source blob is located.</param>
    /// <param name="sourceName">The name of the blob in the source folder.</param>
    /// <param name="destFolder">The folder where the destination blob will be located.</param>
    /// <param name="destName">The name of the blob in the destination folder.</param>
    /// <returns>An awaitable task.</returns>
    public Task MoveAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName) {
        return provider.MoveAsync(sourceFolder, sourceName, destFolder, destName);
    }

    /// <summary>
    /// Deletes a blob in the specified folder.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>An awaitable task.</returns>
    /// <exception cref="BlobNotFoundException">If the specified blob could not be found.</exception>
    public Task DeleteAsync(BlobStorageFolders folder, string blobName) {
        // Throws when the blob is missing. DeleteIfExistsAsync does nothing in that case.
        return provider.DeleteAsync(folder, blobName);
    }

    /// <summary>
    /// Deletes a blob in the specified folder if it exists. If it doesn't, the operation is a noop.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>An awaitable task.</returns>
    public Task DeleteIfExistsAsync(BlobStorageFolders folder, string blobName) {
        return provider.DeleteIfExistsAsync(folder, blobName);
    }

    /// <summary>
    /// Gets the entire content of a blob from the storage. This method throws an exception
    /// if the blob doesn't exist.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>The content of the blob.</returns>
    public Task<byte[]> GetAsync(BlobStorageFolders folder, string blobName) {
        // Loads the whole blob into memory, so large blobs are better read with OpenReadAsync.
        return provider.GetAsync(folder, blobName);
    }

    /// <summary>
    /// Gets the entire content of a blob from the storage if it exists.
    /// This method returns null if the blob doesn't exist.
    /// </summary>
    /// <param name="folder">The folder where the blob is located.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <returns>The content or null.</returns>
    public Task<byte[]?> GetIfExistsAsync(BlobStorageFolders folder, string blobName) {
        // Yields null rather than throwing when the blob is missing.
        return provider.GetIfExistsAsync(folder, blobName);
    }

    /// <summary>
    /// Copies the stream to a blob. The blob is created of overwritten. The stream can be 0 bytes long.
    /// </summary>
    /// <param name="folder">The folder where the blob must be created.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <param name="stream">The stream to copy.</param>
    /// <returns>An awaitable task.</returns>
    public Task PutAsync(BlobStorageFolders folder, string blobName, Stream stream) {
        // An empty stream creates an empty blob.
        return provider.PutAsync(folder, blobName, stream);
    }

    /// <summary>
    /// Store the given content by its digest in the given folder. If the digest already exists, this is a noop.
    /// </summary>
    /// <param name="folder">The folder where the blob must be created.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <param name="content">The content of the blob. Can be empty.</param>
    /// <returns>A task that awaits completion of this operation.</returns>
    public Task PutAsync(BlobStorageFolders folder, string blobName, byte[] content) {
        // Does nothing if the content is already present.
        return provider.PutAsync(folder, blobName, content);
    }

    /// <summary>
    /// Copies the stream to a blob. The blob is created of overwritten. This method returns the digest of the blob.
    /// </summary>
    /// <param name="folder">The folder where the blob must be created.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <param name="stream">The stream to copy.</param>
    /// <returns>A tuple containing the content length and the SHA-256, in that order, of the uploaded content.</returns>
    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream) {
        // The returned BlobInfo carries both the length and the SHA-256 of what was written.
        return provider.PutAndComputeDigestAsync(folder, blobName, stream);
    }

    /// <summary>
    /// Store the given content by its digest in the given folder, if not present. This method returns the digest of the blob.
    /// </summary>
    /// <param name="folder">The folder where the blob must be created.</param>
    /// <param name="blobName">The name of the blob in the folder.</param>
    /// <param name="content">The content of the blob. Can be empty.</param>
    /// <returns>A tuple containing the content length and the SHA-256, in that order, of the uploaded content.</returns>
    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content) {
        return provider.PutAndComputeDigestAsync(folder, blobName, content);
    }

    /// <summary>
    /// Gets information about a blob.
    /// </summary>
    /// <param name="blobBasicInfo">Basic information about the blob, such as its name and folder.</param>
    /// <returns>A task that awaits retrieval of the blob information.</returns>
    public Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo) {
        return provider.GetBlobInfoAsync(blobBasicInfo);
    }

    /// <summary>
    /// Lists the files in the folder.
    /// </summary>
    /// <param name="folder">The folder to list.</param>
    /// <returns>An awaitable task that resolves with the list of items inside the folder.</returns>
    /// <remarks>
    /// Since some cloud providers may not really have a concept of folders, the contents of those subfolders will
    /// also be included. The returned BlobItem instances have a DirectoryPath property which can be used to
    /// determine whether they are actually in a subfolder. 
    /// </remarks>
    public Task<List<BlobBasicInfo>> ListFolderAsync(BlobStorageFolders folder) {
        // Items in subfolders are included as well. Use DirectoryPath to tell them apart.
        return provider.ListFolderAsync(folder);
    }

    /// <summary>
    /// Determines whether the blob exists.
    /// </summary>
    /// <param name="folder">The blob's folder.</param>
    /// <param name="blobName">The name of the blob within the folder.</param>
    /// <returns>true if the blob exists, false otherwise.</returns>
    public Task<bool> ExistsAsync(BlobStorageFolders folder, string blobName) {
        return provider.ExistsAsync(folder, blobName);
    }

    /// <summary>
    /// Copies the stream to a blob, using the specified digest algorithm (returned in the <see cref="BlobInfo"/>).
    /// </summary>
    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm) {
        // The digest is computed with the given algorithm instead of SHA-256.
        return provider.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
    }

    /// <summary>
    /// Store the given content in the given folder using its digest (returned in the <see cref="BlobInfo"/>).
    /// If the digest already exists, this is a noop.
    /// </summary>
    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm) {
        return provider.PutAndComputeDigestAsync(folder, blobName, content, digestAlgorithm);
    }

    /// <summary>
    /// Starts a segmented upload. Returns a ticket (string) that must be used to start an upload segment.
    /// </summary>
    /// <returns>An identifier (a string) for the segmented upload job.</returns>
    public Task<string> StartSegmentedUploadAsync(BlobStorageFolders folder, string blobName) {
        // The returned ticket identifies the job in later segment and completion calls.
        return provider.StartSegmentedUploadAsync(folder, blobName);
    }

    /// <summary>
    /// Uploads a segment to a segmented upload job. This method should be later followed by a call to
    /// CompleteSegmentedUpload, passing the return value of this function to that method.
    /// </summary>
    /// <param name="ticket">The identifier for the upload job.</param>
    /// <param name="segmentNumber">The number of the segment in the upload job.</param>
    /// <param name="segmentStream">The stream to upload.</param>
    /// <param name="segmentMD5">The MD5 hash of the segment being uploaded (MUST be calculated by the caller).</param>
    /// <returns>An "Id" which must be specified in the CompleteSegmentedUpload method.</returns>
    public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5) {
        // The caller must compute the MD5 of the segment. The returned id is needed to complete
        // the upload.
        return provider.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);
    }

    /// <summary>
    /// Completes a segmented upload job. Clients must call this method to finalize the upload of a blob by uploading
    /// its individual segments.
    /// </summary>
    /// <param name="ticket">The ticket identifying the segmented upload job.</param>
    /// <param name="segmentCount">The number of segments that were uploaded.</param>
    public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount) {
        // The count must match the number of segments that were uploaded.
        return provider.CompleteSegmentedUploadAsync(ticket, segmentCount);
    }

    /// <summary>
    /// Completes a segmented upload job. Clients must call this method to finalize the upload of a blob by uploading
    /// its individual segments.
    /// </summary>
    /// <param name="ticket">The ticket identifying the segmented upload job.</param>
    /// <param name="segmentIds">The ids of the segments as returned by calls to UploadSegment.</param>
    public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds) {
        // Segment ids are passed in the order the segments should be joined.
        return provider.CompleteSegmentedUploadAsync(ticket, segmentIds);
    }

    /// <summary>
    /// See <see cref="IBlobStorage{TFolders}.GetSegmentedUploadInfoAsync(string)"/>.
    /// </summary>
    public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket) {
        // Returns the folder and blob name recorded for the ticket.
        return provider.GetSegmentedUploadInfoAsync(ticket);
    }
}
