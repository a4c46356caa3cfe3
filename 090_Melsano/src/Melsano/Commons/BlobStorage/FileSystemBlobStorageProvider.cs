/*
 * Stores blobs as plain files under the configured root, mapping a folder and blob name to a
 * relative path whose '/' separators become directories. The copy, move, delete, list, read and
 * write operations become direct System.IO calls that finish synchronously behind completed tasks.
 * A segmented upload writes each segment to its own file inside a per-upload directory named by a
 * random id. The ticket handed to the caller is that id plus the target folder and blob name,
 * serialized as JSON and base64url-encoded. Completing the upload reads the ticket back, appends
 * the segment files in the given order into the target blob, then removes the upload directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Keeps blobs as files under <see cref="FileSystemBlobStorageOptions.Path"/>; segmented uploads are kept in
    /// "_uploads/{id}" until completed.
    /// </summary>
    internal class FileSystemBlobStorageProvider : IBlobStorageProvider
    {
        /// <summary>
        /// Upload directories sit under the same root as the blobs, in "_uploads/{id}".
        /// </summary>
        private const string UploadsDirName = "_uploads";
        private readonly FileSystemBlobStorageOptions options;
        private readonly ILogger<FileSystemBlobStorageProvider> logger;

        public FileSystemBlobStorageProvider(FileSystemBlobStorageOptions options, ILogger<FileSystemBlobStorageProvider> logger)
        {
            // A null options object and an empty Path both fail here, so every later Path.Combine
            // has a root to start from.
            if (string.IsNullOrEmpty(options?.Path))
                throw new InvalidOperationException("The FileSystem blob storage requires the setting Path");
            this.options = options;
            this.logger = logger;
        }

        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes (4 MiB) per segment.
        /// </summary>
        public int SegmentLength => 4 * 1024 * 1024;

        public bool CanPut => true;

        /// <summary>
        /// The '/' replacement turns nested blob names into subdirectories on every platform, so a
        /// name with one '/' becomes a file one directory below the folder's directory.
        /// </summary>
        private string getPath(string folder, string blobName) =>
            Path.Combine(this.options.Path, BlobUtil.FormatBlobName(folder, blobName).Replace('/', Path.DirectorySeparatorChar));

        /// <summary>
        /// Used by the operations that need the blob to exist, so a missing blob raises
        /// BlobNotFoundException instead of a System.IO exception.
        /// </summary>
        private string getExistingPath(string folder, string blobName)
        {
            var path = this.getPath(folder, blobName);
            if (!File.Exists(path))
                throw new BlobNotFoundException("Blob not found -- " + folder + ":" + blobName);
            return path;
        }

        public Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            var source = this.getExistingPath(sourceFolder, sourceName);
            var dest = this.getPath(destFolder, destName);
            // The destination's directory may not exist yet, and CreateDirectory does nothing if
            // it does. The true argument below overwrites an existing destination blob.
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(source, dest, true);
            return Task.CompletedTask;
        }

        public Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            var source = this.getExistingPath(sourceFolder, sourceName);
            var dest = this.getPath(destFolder, destName);
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            // Overwrites an existing destination, as CopyAsync does.
            File.Move(source, dest, true);
            return Task.CompletedTask;
        }

        public Task DeleteAsync(string folder, string blobName)
        {
            // Goes through getExistingPath, so a missing blob raises BlobNotFoundException, unlike
            // DeleteIfExistsAsync.
            File.Delete(this.getExistingPath(folder, blobName));
            return Task.CompletedTask;
        }

        public Task DeleteIfExistsAsync(string folder, string blobName)
        {
            // File.Delete raises no error when the file itself is absent, which gives the
            // if-exists behavior.
            File.Delete(this.getPath(folder, blobName));
            return Task.CompletedTask;
        }

        public Task<bool> ExistsAsync(string folder, string blobName) => Task.FromResult(File.Exists(this.getPath(folder, blobName)));

        public async Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName)
        {
            // Reads the whole file into Stream.Null only to compute its MD5 digest, so the cost
            // grows with the blob size.
            using (var stream = File.OpenRead(this.getExistingPath(folder, blobName)))
                return await BlobUtil.CopyToAndComputeDigestAsync(stream, Stream.Null, folder, blobName, HashAlgorithmName.MD5);
        }

        public Task<List<BlobBasicInfo>> ListFolderAsync(string folder)
        {
            // The folder's directory is built by getPath with an empty blob name. A missing
            // directory gives an empty list rather than an error.
            var dir = this.getPath(folder, string.Empty);
            var result = new List<BlobBasicInfo>();
            if (Directory.Exists(dir))
            {
                // Recurses into subdirectories and turns each relative path back into a
                // '/'-separated blob name, so "a\b.pdf" found on Windows is listed as "a/b.pdf".
                result.AddRange(Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                    .Select(f => new BlobBasicInfo(folder, Path.GetRelativePath(dir, f).Replace(Path.DirectorySeparatorChar, '/'), new FileInfo(f).Length)));
            }
            return Task.FromResult(result);
        }

        public Task<Stream> OpenReadAsync(string folder, string blobName) =>
            Task.FromResult<Stream>(File.OpenRead(this.getExistingPath(folder, blobName)));

        /// <summary>
        /// Returns a null stream, not an exception, when the blob is missing. The caller owns and
        /// disposes any stream returned.
        /// </summary>
        public Task<Stream> OpenReadIfExistsAsync(string folder, string blobName)
        {
            var path = this.getPath(folder, blobName);
            return Task.FromResult<Stream>(File.Exists(path) ? File.OpenRead(path) : null);
        }

        public Task<Stream> OpenWriteAsync(string folder, string blobName)
        {
            var path = this.getPath(folder, blobName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates an existing blob. The caller must dispose the returned stream
            // to finish the write.
            return Task.FromResult<Stream>(File.Create(path));
        }

        /// <summary>
        /// Copies from the source stream's current position to its end and leaves the source stream
        /// open.
        /// </summary>
        public async Task PutAsync(string folder, string blobName, Stream stream)
        {
            using (var file = await this.OpenWriteAsync(folder, blobName))
                await stream.CopyToAsync(file);
        }

        #region Segmented upload

        /// <summary>
        /// Serialized whole into the ticket, so its property names are part of the ticket format.
        /// </summary>
        private class UploadTicket
        {
            public string Id { get; set; }
            public string Folder { get; set; }
            public string BlobName { get; set; }
        }

        private string getUploadDir(string id) => Path.Combine(this.options.Path, UploadsDirName, id);

        private UploadTicket readTicket(string ticket)
        {
            var info = JsonSerializer.Deserialize<UploadTicket>(BlobUtil.ConvertFromBase64UrlString(ticket));
            // Rejects a ticket whose id holds file-name-invalid characters before the id is used
            // in a path. Also rejects a ticket whose upload directory is gone, that is, one
            // already completed or never started.
            if (info?.Id == null || info.Id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Directory.Exists(this.getUploadDir(info.Id)))
                throw new BlobInvalidUploadTicketException("Upload not found for ticket " + ticket);
            return info;
        }

        public Task<string> StartSegmentedUploadAsync(string folder, string blobName)
        {
            // The "N" format gives 32 hex digits without hyphens, and that string becomes the
            // upload directory name.
            var info = new UploadTicket { Id = Guid.NewGuid().ToString("N"), Folder = folder, BlobName = blobName };
            Directory.CreateDirectory(this.getUploadDir(info.Id));
            return Task.FromResult(BlobUtil.ConvertToBase64UrlString(JsonSerializer.SerializeToUtf8Bytes(info)));
        }

        public async Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
        {
            var info = this.readTicket(ticket);
            // Segments are stored as files named by their decimal number, so segment 7 is
            // "_uploads/{id}/7". Uploading the same number again overwrites it.
            var segmentId = segmentNumber.ToString();
            var path = Path.Combine(this.getUploadDir(info.Id), segmentId);
            string digest;
            // The digest is computed while the data is written, so the incoming stream is read
            // only once.
            using (var file = File.Create(path))
                (digest, _) = await segmentStream.CopyToAndComputeDigestAsync(file, HashAlgorithmName.MD5);
            // A null segmentMD5 skips the check. On a mismatch the stored segment file is removed
            // before throwing, so the segment can be sent again.
            if (segmentMD5 != null && digest != BlobUtil.ConvertToHexString(segmentMD5))
            {
                File.Delete(path);
                throw new BlobCorruptedSegmentException($"The segment data does not match the digest for blob segment {segmentNumber}");
            }
            // The caller passes this id to CompleteSegmentedUploadAsync later.
            return segmentId;
        }

        /// <summary>
        /// Segment numbers must start at 0: a count of 3 joins "0", "1" and "2" in that order.
        /// </summary>
        public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount) =>
            this.CompleteSegmentedUploadAsync(ticket, Enumerable.Range(0, segmentCount).Select(n => n.ToString()));

        public async Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            var info = this.readTicket(ticket);
            var uploadDir = this.getUploadDir(info.Id);
            // The target blob is created before any segment is checked, and segments are appended
            // in the order given.
            using (var dest = await this.OpenWriteAsync(info.Folder, info.BlobName))
            {
                foreach (var segmentId in segmentIds)
                {
                    var segmentPath = Path.Combine(uploadDir, segmentId);
                    // The invalid-character check keeps a segment id from containing a path
                    // separator.
                    if (segmentId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(segmentPath))
                        throw new InvalidOperationException($"Segment not found on storage: {segmentId}");
                    using (var segment = File.OpenRead(segmentPath))
                        await segment.CopyToAsync(dest);
                }
            }
            // Reached only after every segment has been copied and the destination stream closed.
            Directory.Delete(uploadDir, true);
        }

        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            // Decodes the ticket without checking the upload directory, so it still answers after
            // the upload has been completed.
            var info = JsonSerializer.Deserialize<UploadTicket>(BlobUtil.ConvertFromBase64UrlString(ticket));
            return Task.FromResult((info.Folder, info.BlobName));
        }

        #endregion
    }
}
