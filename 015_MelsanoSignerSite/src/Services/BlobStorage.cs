/*
 * Presents blob storage for the site's BlobStorageFolders by wrapping another IBlobStorage of the
 * same folder type and forwarding almost every member to it unchanged. Three members add behavior:
 * OpenWorkingFileAsync streams a stored blob into a working file, CreateWorkingFileForWriteAsync
 * builds a working file from a write callback without touching storage, and GetStreamAsync returns
 * a blob as a MemoryStream. The class keeps no state besides its two constructor-supplied
 * dependencies.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services.WorkingFiles;
using System.IO;
using System.Security.Cryptography;

namespace Melsano.Signer.Site.Services
{
    public class BlobStorage : IBlobStorage<BlobStorageFolders>
    {
        /// <summary>
        /// Receives every storage operation, including the segment length and name this class
        /// reports as its own.
        /// </summary>
        private readonly IBlobStorage<BlobStorageFolders> underlyingProvider;

        /// <summary>
        /// Used only by the two working-file methods; no blob read or write goes through it.
        /// </summary>
        private readonly WorkingFileProvider workingFileProvider;

        public int SegmentLength => underlyingProvider.SegmentLength;

        public string Name => underlyingProvider.Name;

        public BlobStorage(IBlobStorage<BlobStorageFolders> underlyingProvider, WorkingFileProvider workingFileProvider)
        {
            this.underlyingProvider = underlyingProvider;
            this.workingFileProvider = workingFileProvider;
        }

        /// <summary>
        /// The await of CreateAsync sits inside the await using scope, so the source stream stays
        /// open for the whole call and is disposed only after CreateAsync finishes or throws.
        /// </summary>
        public async Task<WorkingFile> OpenWorkingFileAsync(BlobStorageFolders folder, string blobName)
        {
            await using var sourceStream = await underlyingProvider.OpenReadAsync(folder, blobName);
            return await workingFileProvider.CreateAsync(sourceStream);
        }

        /// <summary>
        /// Touches no blob: the working file's content comes only from what writeCallback writes to
        /// the stream the provider hands it.
        /// </summary>
        public Task<WorkingFile> CreateWorkingFileForWriteAsync(Func<Stream, Task> writeCallback)
        {
            return workingFileProvider.CreateForWriteAsync(writeCallback);
        } 

        public Task CopyAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
        {
            return underlyingProvider.CopyAsync(sourceFolder, sourceName, destFolder, destName);
        }

        public Task DeleteAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.DeleteAsync(folder, blobName);
        }

        public Task DeleteIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.DeleteIfExistsAsync(folder, blobName);
        }

        public Task<byte[]> GetAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.GetAsync(folder, blobName);
        }

        /// <summary>
        /// The provider's stream is disposed before this method returns, so only the MemoryStream
        /// produced by ToMemoryStream outlives the call.
        /// </summary>
        public async Task<MemoryStream> GetStreamAsync(BlobStorageFolders folder, string blobName)
        {
            await using var stream = await underlyingProvider.OpenReadAsync(folder, blobName);
            return stream.ToMemoryStream();
        }

        public Task<byte[]> GetIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.GetIfExistsAsync(folder, blobName);
        }

        public Task<BlobInfo> GetBlobInfoAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.GetBlobInfoAsync(folder, blobName);
        }

        public Task MoveAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
        {
            return underlyingProvider.MoveAsync(sourceFolder, sourceName, destFolder, destName);
        }

        /// <summary>
        /// Hands back the provider's stream itself, so disposing it is the caller's job, unlike
        /// GetStreamAsync.
        /// </summary>
        public Task<Stream> OpenReadAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.OpenReadAsync(folder, blobName);
        }

        public Task<Stream> OpenReadIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.OpenReadIfExistsAsync(folder, blobName);
        }

        public Task<Stream> OpenWriteAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.OpenWriteAsync(folder, blobName);
        }

        /// <summary>
        /// This overload and the byte-array one below pass no HashAlgorithmName, leaving the digest
        /// algorithm to the underlying provider.
        /// </summary>
        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream)
        {
            return underlyingProvider.PutAndComputeDigestAsync(folder, blobName, stream);
        }

        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content)
        {
            return underlyingProvider.PutAndComputeDigestAsync(folder, blobName, content);
        }

        public Task PutAsync(BlobStorageFolders folder, string blobName, Stream stream)
        {
            return underlyingProvider.PutAsync(folder, blobName, stream);
        }

        public Task PutAsync(BlobStorageFolders folder, string blobName, byte[] content)
        {
            return underlyingProvider.PutAsync(folder, blobName, content);
        }

        /// <summary>
        /// Overload taking a BlobBasicInfo, the element type ListFolderAsync returns, so listed
        /// entries can be passed straight in.
        /// </summary>
        public Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo)
        {
            return underlyingProvider.GetBlobInfoAsync(blobBasicInfo);
        }

        public Task<List<BlobBasicInfo>> ListFolderAsync(BlobStorageFolders folder)
        {
            return underlyingProvider.ListFolderAsync(folder);
        }

        public Task<bool> ExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.ExistsAsync(folder, blobName);
        }

        /// <summary>
        /// Same as the earlier stream overload, except the caller chooses the digest algorithm.
        /// </summary>
        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm)
        {
            return underlyingProvider.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
        }

        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm)
        {
            return underlyingProvider.PutAndComputeDigestAsync(folder, blobName, content, digestAlgorithm);
        }

        /// <summary>
        /// The segmented-upload members take string tickets and forward them unchanged, so any
        /// checks on segment order or content happen in the underlying provider.
        /// </summary>
        public Task<string> StartSegmentedUploadAsync(BlobStorageFolders folder, string blobName)
        {
            return underlyingProvider.StartSegmentedUploadAsync(folder, blobName);
        }

        public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
        {
            return underlyingProvider.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);
        }

        public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
        {
            return underlyingProvider.CompleteSegmentedUploadAsync(ticket, segmentCount);
        }

        /// <summary>
        /// The other completion form passes only a count; this one passes a sequence of segment ids
        /// as given.
        /// </summary>
        public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            return underlyingProvider.CompleteSegmentedUploadAsync(ticket, segmentIds);
        }

        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            return underlyingProvider.GetSegmentedUploadInfoAsync(ticket);
        }
    }
}
