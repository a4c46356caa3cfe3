/*
 * Wraps IBlobStorage calls so engine code can pass a Guid where the storage expects a blob name.
 * Each overload turns the Guid into its text with Guid.ToString() and forwards every other
 * argument unchanged. That default text is 36 characters of lower-case hex in groups split by
 * hyphens. The same Guid therefore always names the same blob, whichever overload wrote or reads
 * it.
 */
using Melsano.Commons.BlobStorage;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Blob storage calls with the engine's Guid blob ids (stored under the id's text) and segments sent without a digest.
/// </summary>
public static class EngineBlobStorageExtensions
{
    /// <summary>
    /// A blob written with the Guid's text by other code is found here only if that code used the
    /// same default format. Upper-case or brace-wrapped forms name a different blob.
    /// </summary>
    public static Task<Stream> OpenReadAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.OpenReadAsync(folder, blobId.ToString());
    public static Task<Stream> OpenWriteAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.OpenWriteAsync(folder, blobId.ToString());
    public static Task<byte[]> GetAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.GetAsync(folder, blobId.ToString());
    public static Task<byte[]> GetIfExistsAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.GetIfExistsAsync(folder, blobId.ToString());
    public static Task PutAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId, byte[] content) => storage.PutAsync(folder, blobId.ToString(), content);
    public static Task PutAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId, Stream content) => storage.PutAsync(folder, blobId.ToString(), content);
    /// <summary>
    /// Like PutAsync, but also returns the BlobInfo the storage produces while it computes the
    /// digest over the stream.
    /// </summary>
    public static Task<BlobInfo> PutAndComputeDigestAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId, Stream content) => storage.PutAndComputeDigestAsync(folder, blobId.ToString(), content);
    public static Task CopyAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders sourceFolder, Guid sourceBlobId, TFolders destinationFolder, Guid destinationBlobId) => storage.CopyAsync(sourceFolder, sourceBlobId.ToString(), destinationFolder, destinationBlobId.ToString());
    public static Task DeleteIfExistsAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.DeleteIfExistsAsync(folder, blobId.ToString());
    /// <summary>
    /// The returned ticket is the only link between the upload and its folder and blob.
    /// UploadSegmentAsync below takes no folder or Guid, so callers must keep this ticket.
    /// </summary>
    public static Task<string> StartSegmentedUploadAsync<TFolders>(this IBlobStorage<TFolders> storage, TFolders folder, Guid blobId) => storage.StartSegmentedUploadAsync(folder, blobId.ToString());
    public static Task<string> UploadSegmentAsync<TFolders>(this IBlobStorage<TFolders> storage, string ticket, int segmentNumber, Stream segment) => storage.UploadSegmentAsync(ticket, segmentNumber, segment, null!);
}
