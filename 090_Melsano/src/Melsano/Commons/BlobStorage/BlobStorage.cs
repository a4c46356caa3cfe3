/*
 * Implements the string-folder blob storage on top of one IBlobStorageProvider, running provider
 * calls through runFuncAsync or runActionAsync so that any failure other than a
 * BlobStorageException surfaces as a BlobStorageException with the original as inner exception.
 * Byte-array reads and writes are built from the provider's streams, and digest uploads stream
 * through BlobUtil into the provider's write stream. Segmented uploads hand out tickets that are
 * the provider's upload info protected with an ASP.NET Core data protector; each later segment
 * call unprotects the ticket before passing it on, and a ticket that fails to unprotect raises
 * BlobInvalidUploadTicketException, which then passes through the same wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;

namespace Melsano.Commons.BlobStorage
{
    class BlobStorage: IBlobStorage
    {
        readonly IBlobStorageProvider provider;
        /// <summary>
        /// Protector whose purpose string is the full type name plus a suffix, so only a protector
        /// with the same purpose can unprotect tickets made here.
        /// </summary>
        readonly IDataProtector segmentedUploadTicketProtector;

        public BlobStorage(string name, IBlobStorageProvider provider, IDataProtectionProvider dataProtectionProvider)
        {
            this.Name = name;
            this.provider = provider;
            this.segmentedUploadTicketProtector = dataProtectionProvider.CreateProtector(typeof(BlobStorage).FullName + ":SegmentedUploadTicket");
        }

        public string Name { get; private set; }

        public int SegmentLength => this.provider.SegmentLength;

        public async Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo)
        {
            // These argument checks run before the wrapper, so they throw plain
            // ArgumentNullException and InvalidOperationException, not BlobStorageException.
            if (blobBasicInfo == null)
                throw new ArgumentNullException(nameof(blobBasicInfo));

            // A BlobInfo already carries its checksum and is returned without asking the provider;
            // only a plain BlobBasicInfo needs a lookup, which requires a name.
            if (blobBasicInfo is BlobInfo blobInfo) return blobInfo;
            if (string.IsNullOrEmpty(blobBasicInfo.Name))
                throw new InvalidOperationException("The given BlobBasicInfo does not have the Name property filled");
            return await this.runFuncAsync(() => this.provider.GetBlobInfoAsync(blobBasicInfo.Folder, blobBasicInfo.Name));
        }
        public Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName) =>
            this.runActionAsync(() => this.provider.CopyAsync(sourceFolder, sourceName, destFolder, destName));

        public Task DeleteAsync(string folder, string blobName) =>
            this.runActionAsync(() => this.provider.DeleteAsync(folder, blobName));

        public Task DeleteIfExistsAsync(string folder, string blobName) =>
            this.runActionAsync(() => this.provider.DeleteIfExistsAsync(folder, blobName));

        public Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName) =>
            this.runFuncAsync(() => this.provider.GetBlobInfoAsync(folder, blobName));

        public Task<bool> ExistsAsync(string folder, string blobName) =>
            this.runFuncAsync(() => this.provider.ExistsAsync(folder, blobName));

        public Task<List<BlobBasicInfo>> ListFolderAsync(string folder) =>
            this.runFuncAsync(() => this.provider.ListFolderAsync(folder));

        public Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName) =>
            this.runActionAsync(() => this.provider.MoveAsync(sourceFolder, sourceName, destFolder, destName));

        public Task<Stream> OpenReadAsync(string folder, string blobName) =>
            this.runFuncAsync(() => this.provider.OpenReadAsync(folder, blobName));

        public Task<Stream> OpenReadIfExistsAsync(string folder, string blobName) =>
            this.runFuncAsync(() => this.provider.OpenReadIfExistsAsync(folder, blobName));

        public Task<Stream> OpenWriteAsync(string folder, string blobName) =>
            this.runFuncAsync(() => this.provider.OpenWriteAsync(folder, blobName));

        public async Task<byte[]> GetAsync(string folder, string blobName) =>
            await this.runFuncAsync(async () =>
            {
                // Reads the whole blob into memory; the provider stream is disposed before ToArray
                // copies the buffer.
                using (var buffer = new MemoryStream())
                {
                    using (Stream blobStream = await this.provider.OpenReadAsync(folder, blobName))
                        await blobStream.CopyToAsync(buffer);
                    return buffer.ToArray();
                }
            });

        public async Task<byte[]> GetIfExistsAsync(string folder, string blobName) =>
            await this.runFuncAsync(async () =>
            {
                using (var buffer = new MemoryStream())
                {
                    Stream blobStream = await this.provider.OpenReadIfExistsAsync(folder, blobName);
                    // A null stream means the blob is missing, and null is returned instead of an
                    // empty array, so callers can tell absence from an empty blob.
                    if (blobStream == null)
                        return null;
                    using (blobStream)
                        await blobStream.CopyToAsync(buffer);
                    return buffer.ToArray();
                }
            });

        public async Task PutAsync(string folder, string blobName, Stream stream) =>
            await this.runActionAsync(async () =>
            {
                // Providers that cannot put directly get the content copied into a write stream
                // instead, which is disposed when copying ends.
                if (this.provider.CanPut)
                    await this.provider.PutAsync(folder, blobName, stream);
                else
                    using (Stream blobStream = await this.provider.OpenWriteAsync(folder, blobName))
                        await stream.CopyToAsync(blobStream);
            });

        /// <summary>
        /// Wraps the array in a MemoryStream so the stream overload chooses between the provider's
        /// put and write paths.
        /// </summary>
        public Task PutAsync(string folder, string blobName, byte[] content) =>
            this.PutAsync(folder, blobName, new MemoryStream(content));

        /// <summary>
        /// MD5 is the digest algorithm for both overloads that take none.
        /// </summary>
        public Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, System.IO.Stream stream) =>
            this.PutAndComputeDigestAsync(folder, blobName, stream, HashAlgorithmName.MD5);

        public async Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, System.IO.Stream stream, HashAlgorithmName digestAlgorithm) =>
            await this.runFuncAsync(async () =>
            {
                // Goes through OpenWrite even when the provider can put directly, because BlobUtil
                // copies into the write stream and builds the returned BlobInfo from folder, name
                // and digest algorithm.
                using (Stream blobStream = await this.provider.OpenWriteAsync(folder, blobName))
                    return await BlobUtil.CopyToAndComputeDigestAsync(
                        stream, blobStream,
                        folder, blobName,
                        digestAlgorithm);
            });

        public Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, byte[] content) =>
            this.PutAndComputeDigestAsync(folder, blobName, content, HashAlgorithmName.MD5);

        public Task<BlobInfo> PutAndComputeDigestAsync(string folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm) =>
            this.PutAndComputeDigestAsync(folder, blobName, new MemoryStream(content), digestAlgorithm);

        public Task<string> StartSegmentedUploadAsync(string folder, string blobName) => 
            this.runFuncAsync(async () =>
            {
                var protector = this.segmentedUploadTicketProtector;
                var uploadInfo = await this.provider.StartSegmentedUploadAsync(folder, blobName);
                // The provider's upload info is protected before being returned, so the caller
                // gets an opaque ticket and any change to it makes Unprotect fail later.
                return protector.Protect(uploadInfo);
            });

        public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5 = null) =>
            this.runFuncAsync(() => this.provider.UploadSegmentAsync(this.unprotectUploadTicket(ticket), segmentNumber, segmentStream, segmentMD5));

        public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount) => 
            this.runActionAsync(() => this.provider.CompleteSegmentedUploadAsync(this.unprotectUploadTicket(ticket), segmentCount));

        public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds) => 
            this.runActionAsync(() => this.provider.CompleteSegmentedUploadAsync(this.unprotectUploadTicket(ticket), segmentIds));

        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket) =>
            this.runFuncAsync(() => this.provider.GetSegmentedUploadInfoAsync(this.unprotectUploadTicket(ticket)));

        /// <summary>
        /// Only CryptographicException, which Unprotect throws for altered or foreign payloads, is
        /// translated; other exceptions propagate unchanged.
        /// </summary>
        string unprotectUploadTicket(string ticket)
        {
            try
            {
                return this.segmentedUploadTicketProtector.Unprotect(ticket);
            }
            catch (CryptographicException ex)
            {
                throw new BlobInvalidUploadTicketException("Invalid upload ticket", ex);
            }
        }

        /// <summary>
        /// asyncFunc is invoked inside the try, so exceptions thrown before its first await are
        /// caught too. BlobStorageException and its subclasses pass unchanged so they are not
        /// wrapped twice; anything else, such as an IOException from the provider, becomes a
        /// BlobStorageException with the original as inner exception.
        /// </summary>
        async Task<T> runFuncAsync<T>(Func<Task<T>> asyncFunc)
        {
            try
            {
                return await asyncFunc();
            }
            catch (BlobStorageException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BlobStorageException("A blob storage error has occurred", ex);
            }
        }

        /// <summary>
        /// Same translation as runFuncAsync, for operations without a result.
        /// </summary>
        async Task runActionAsync(Func<Task> asyncAction)
        {
            try
            {
                await asyncAction();
            }
            catch (BlobStorageException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BlobStorageException("A blob storage error has occurred", ex);
            }
        }
    }
}
