/*
 * Wraps another IBlobStorage<BlobStorageFolders> and forwards every member to it unchanged, so the
 * site has a concrete BlobStorage type that extension methods can target. The extension class adds
 * Guid-keyed helpers, including saving and loading JSON objects. Those helpers all name blobs by
 * the Guid's default string form. As a result, a blob written through one helper is found by the
 * others, and by the string-named members when given the same name.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Psc.Site.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Services
{
    /// <summary>
    /// Wrapper around IBlobStorage to specialize the API for BlobStorageFolders
    /// </summary>
    public class BlobStorage : IBlobStorage<BlobStorageFolders>
    {
        /// <summary>
        /// Every member below calls this provider with the same arguments and returns its task
        /// directly. Results, exceptions and missing-blob behaviour are all the provider's own.
        /// </summary>
        private readonly IBlobStorage<BlobStorageFolders> provider;

        /// <summary>
        /// Read from the provider on each access; nothing is cached in the wrapper.
        /// </summary>
        public string Name => provider.Name;
        public int SegmentLength => provider.SegmentLength;

        public BlobStorage(IBlobStorage<BlobStorageFolders> provider)
        {
            this.provider = provider;
        }

        public Task<BlobInfo> GetBlobInfoAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.GetBlobInfoAsync(folder, blobName);
        }

        public Task<Stream> OpenReadAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.OpenReadAsync(folder, blobName);
        }

        /// <summary>
        /// The IfExists variants leave missing-blob handling to the provider. GetJsonIfExistsAsync
        /// below treats a null result as absent.
        /// </summary>
        public Task<Stream> OpenReadIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.OpenReadIfExistsAsync(folder, blobName);
        }

        public Task<Stream> OpenWriteAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.OpenWriteAsync(folder, blobName);
        }

        public Task CopyAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
        {
            return this.provider.CopyAsync(sourceFolder, sourceName, destFolder, destName);
        }

        public Task MoveAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
        {
            return this.provider.MoveAsync(sourceFolder, sourceName, destFolder, destName);
        }

        public Task DeleteAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.DeleteAsync(folder, blobName);
        }

        public Task DeleteIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.DeleteIfExistsAsync(folder, blobName);
        }

        public Task<byte[]> GetAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.GetAsync(folder, blobName);
        }

        public Task<byte[]> GetIfExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.GetIfExistsAsync(folder, blobName);
        }

        public Task PutAsync(BlobStorageFolders folder, string blobName, Stream stream)
        {
            return this.provider.PutAsync(folder, blobName, stream);
        }

        public Task PutAsync(BlobStorageFolders folder, string blobName, byte[] content)
        {
            return this.provider.PutAsync(folder, blobName, content);
        }

        /// <summary>
        /// Overloads without a HashAlgorithmName leave the choice of digest algorithm to the
        /// provider.
        /// </summary>
        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream)
        {
            return this.provider.PutAndComputeDigestAsync(folder, blobName, stream);
        }

        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content)
        {
            return this.provider.PutAndComputeDigestAsync(folder, blobName, content);
        }

        public Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo)
        {
            return this.provider.GetBlobInfoAsync(blobBasicInfo);
        }

        public Task<List<BlobBasicInfo>> ListFolderAsync(BlobStorageFolders folder)
        {
            return this.provider.ListFolderAsync(folder);
        }

        public Task<bool> ExistsAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.ExistsAsync(folder, blobName);
        }

        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm)
        {
            return this.provider.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
        }

        public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm)
        {
            return this.provider.PutAndComputeDigestAsync(folder, blobName, content, digestAlgorithm);
        }

        /// <summary>
        /// Starts a ticket-based upload. The returned ticket is passed to UploadSegmentAsync for
        /// each segment and then to one of the CompleteSegmentedUploadAsync overloads.
        /// GetSegmentedUploadInfoAsync maps a ticket back to its folder and blob name.
        /// </summary>
        public Task<string> StartSegmentedUploadAsync(BlobStorageFolders folder, string blobName)
        {
            return this.provider.StartSegmentedUploadAsync(folder, blobName);
        }

        /// <summary>
        /// Segment number, stream and MD5 reach the provider untouched; this wrapper checks none of
        /// them.
        /// </summary>
        public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
        {
            return this.provider.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);
        }

        /// <summary>
        /// Two ways to finish an upload: by segment count here, or by an explicit list of segment
        /// ids in the overload below.
        /// </summary>
        public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
        {
            return this.provider.CompleteSegmentedUploadAsync(ticket, segmentCount);
        }

        public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            return this.provider.CompleteSegmentedUploadAsync(ticket, segmentIds);
        }

        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            return this.provider.GetSegmentedUploadInfoAsync(ticket);
        }
    }

    /// <summary>
    /// Extension methods over BlobStorage
    /// </summary>
    public static class BlobStorageExtensions
    {
        /// <summary>
        /// Helper method to save json serializable into a blob.
        /// </summary>
        public static async Task PutJsonAsync<T>(this BlobStorage blobStorage, BlobStorageFolders folder, Guid id, T obj)
        {
            // Serialized with Json.NET default settings and stored as UTF-8 bytes. The blob name
            // is the Guid in its default form: 32 lowercase hex digits in 8-4-4-4-12 groups.
            string json = JsonConvert.SerializeObject(obj);
            var bytes = Encoding.UTF8.GetBytes(json);
            await blobStorage.PutAsync(folder, id.ToString(), bytes);
        }

        /// <summary>
        /// Obtains the json blob details from the specified id if it exists.
        /// </summary>
        public static async Task<T> GetJsonIfExistsAsync<T>(this BlobStorage blobStorage, BlobStorageFolders folder, Guid id)
        {
            // Uses the same naming as PutJsonAsync, so an object saved there is found here.
            var bytes = await blobStorage.GetIfExistsAsync(folder, id.ToString());
            if (bytes == null)
            {
                // A missing blob gives default(T): null for reference types, or the zero value for
                // value types. For value types this cannot be told apart from a stored zero.
                return default(T);
            }

            string json = Encoding.UTF8.GetString(bytes);
            // Malformed JSON makes Json.NET throw, and the exception is not caught here.
            var obj = JsonConvert.DeserializeObject<T>(json);

            return obj;
        }

        // Blobs keyed by id use the Guid's default string form as name, as above.
        public static Task PutAsync(this BlobStorage blobStorage, BlobStorageFolders folder, Guid id, byte[] content) => blobStorage.PutAsync(folder, id.ToString(), content);

        /// <summary>
        /// Guid overloads pass the Guid's string form to the string-named members, which forward to
        /// the provider.
        /// </summary>
        public static Task<byte[]> GetAsync(this BlobStorage blobStorage, BlobStorageFolders folder, Guid id) => blobStorage.GetAsync(folder, id.ToString());

        public static Task DeleteAsync(this BlobStorage blobStorage, BlobStorageFolders folder, Guid id) => blobStorage.DeleteAsync(folder, id.ToString());
    }
}
