using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    /// <summary>
    /// Blob storage service for accessing the local filesystem.
    /// </summary>
    public class LocalStorageService : IBlobStorageService {

        /// <summary>
        /// Root folder for all blobs; blob files sit two folder levels below it.
        /// </summary>
        private string directory;

        /// <summary>
        /// The size of each blob part in bytes.
        /// </summary>
        public int PartSize { get { return 2 * 1024 * 1024; } }

        /// <summary>
        /// Creates a LocalStorageService object to access the local filesystem within the specified
        /// directory.
        /// </summary>
        /// <param name="directory">The directory where the blobs will be stored (or <c>null</c> to
        /// use the temporary folder).</param>
        /// <param name="tempFolder">The name of a temporary folder to use if <c>directory</c> is
        /// null.</param>
        public LocalStorageService(string directory, string tempFolder) {
            // A null directory falls back to a folder under the system temp path, named by
            // tempFolder.
            this.directory = directory ?? Path.Combine(Path.GetTempPath(), tempFolder);
            // Does nothing if the folder already exists, so constructing several instances is
            // harmless.
            Directory.CreateDirectory(this.directory);
        }

        /// <summary>
        /// Initiates a multipart upload transaction.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <returns>Encoded ticket that can be passed to UploadPartAsync() and
        /// EndMultipartUploadAsync().</returns>
        public Task<string> BeginMultipartUploadAsync(Guid id) {
            // The ticket is always the empty string here, since this store keeps no per-upload
            // state.
            try {
                // just create the blob file
                createBlobFile(id);
                return Task.FromResult("");
            }
            catch(BlobStorageException) {
                // Blob storage exceptions are passed through unwrapped so callers can still match
                // their exact type.
                throw;
            }
            catch (Exception ex) {
                throw new BlobStorageException(id, $"Error initiating multipart upload of blob {id}", ex);
            }
        }

        /// <summary>
        /// Uploads a blob part.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <param name="ticket">The ticket for the upload in progress.</param>
        /// <param name="partNumber">The part number.</param>
        /// <param name="partStream">The stream with the content.</param>
        /// <param name="partMD5">Content MD5 digest.</param>
        /// <returns>The ETag of the uploaded part.</returns>
        public async Task<string> UploadPartAsync(Guid id, string ticket, int partNumber, Stream partStream, byte[] partMD5) {
            // Fails with BlobNotFoundException if BeginMultipartUploadAsync was not called first
            // for this id.
            try {
                // get a reference to the blob file
                getBlobReference(id);

                // save the part into its corresponding path
                var partPath = getPartPath(id, partNumber);
                // File.Create truncates, so sending the same part number again replaces its
                // earlier content.
                using (var fileStream = File.Create(partPath)) {
                    await partStream.CopyToAsync(fileStream);
                }

                // A null digest skips verification; the part is kept on disk unchecked.
                if (partMD5 != null) {
                    // verify the MD5 digest
                    byte[] digest;
                    using (var fileStream = File.OpenRead(partPath)) {
                        digest = MD5.Create().ComputeHash(fileStream);
                    }
                    // On mismatch the part file stays on disk; a retry overwrites it, and
                    // DeleteAsync removes leftovers.
                    if (!digest.SequenceEqual(partMD5)) {
                        throw new BlobPartCorruptedException(id, partNumber);
                    }
                }

                // NOTE: The part ETag is only returned in the case of actual AWS S3 uploads. In
                // our implementation we return the same hardcoded dummy value for all cases, as
                // the ETag value is not needed in our implementation.
                return "\"\"";
            }
            catch(Exception ex) when(!(ex is BlobStorageException)) {
                // The filter keeps BlobNotFoundException and BlobPartCorruptedException from being
                // wrapped again.
                throw new BlobStorageException(id, $"Error uploading blob {id} part {partNumber}", ex);
            }
        }

        /// <summary>
        /// Finalizes a multipart upload transaction.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <param name="ticket">The ticket for the upload in progress.</param>
        /// <param name="parts">The upload parts.</param>
        public async Task EndMultipartUploadAsync(Guid id, string ticket, System.Collections.Generic.IEnumerable<UploadPart> parts) {
            // The ticket argument is not used by this store.
            try {
                // our "blob file" was already created in the start upload part action. we will now
                // write the contents of each part into it.

                // start by getting the blob reference
                var blobPath = getBlobReference(id);

                // then get the paths of the parts in part number order
                var partPaths = new System.Collections.Generic.List<string>();
                // Parts are joined in the order the caller enumerates them, not sorted by part
                // number, and all must exist before anything is written.
                foreach (var part in parts) {
                    partPaths.Add(getPartReference(id, part.PartNumber));
                }

                // write all parts into the blob file
                using (var blobStream = File.Create(blobPath)) {
                    foreach (var partPath in partPaths) {
                        using (var partStream = File.OpenRead(partPath)) {
                            await partStream.CopyToAsync(blobStream);
                        }
                    }
                }

                // finally, delete the part files
                foreach (var partPath in partPaths) {
                    File.Delete(partPath);
                }
            }
            catch (Exception ex) when (!(ex is BlobStorageException)) {
                throw new BlobStorageException(id, $"Error ending mulitpart upload of blob {id}", ex);
            }
        }

        /// <summary>
        /// Uploads a file record with content from a <c>Stream</c>.
        /// 
        /// NOTE: we expose this Stream-based upload instead of a byte[]-based upload to prevent the loading
        /// of the _entire_ file contents into memory. 
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <param name="content">The stream with the blob's contents.</param>
        public async Task UploadAsync(Guid id, Stream content) {
            // Creates the folder and file if needed; no existence check is made, so an existing
            // blob is overwritten.
            var blobPath = createBlobFile(id);

            using (var fs = File.Create(blobPath)) {
                await content.CopyToAsync(fs);
            }
        }

        /// <summary>
        /// Retrieves the contents of a blob given its unique identifier.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <returns>The stream from which the blob file can be read from.</returns>
        public Task<Stream> OpenReadAsync(Guid id) {
            var blobPath = getBlobReference(id);
            // The caller owns the returned stream and must dispose it.
            return Task.FromResult((Stream) File.OpenRead(blobPath));
        }

        /// <summary>
        /// Deletes a blob from the blob store.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        public Task DeleteAsync(Guid id) {
            FileInfo fileInfo = new FileInfo(getBlobReference(id));
            // Deleting a missing blob throws BlobNotFoundException from getBlobReference before
            // anything is removed.
            fileInfo.Delete();

            // part files could be left over from multipart uploads, so delete them as well
            foreach (var partFile in fileInfo.Directory.GetFiles(fileInfo.Name + "-*")) {
                partFile.Delete();
            }

            // Everything above runs synchronously; WhenAll with no tasks is an already completed
            // task.
            return Task.WhenAll();
        }

        /// <summary>
        /// Reads the content length of an existing bob.
        /// </summary>
        /// <param name="id">The ID of the blob.</param>
        /// <returns>The size of the blob.</returns>
        public Task<long> GetSizeAsync(Guid id) {
            var blobPath = getBlobReference(id);
            return Task.FromResult(new FileInfo(blobPath).Length);
        }

        private string getBlobPath(Guid id) {
            // parent folder for the blob file: when using nested folders we avoid unnecessary
            // filesystem issues caused by large number of files in a single folder (max number of
            // files per folder is typically 32K) and ensures better performance (while the nested
            // folders may not improve performance on NTFS it does make a difference on Linux
            // ext4).
            var sId = id.ToString();
            // Two folder levels from the first four characters of the id, e.g. "3f2a..." goes to
            // 3f\2a\.
            var directory = Path.Combine(this.directory, sId.Substring(0, 2), sId.Substring(2, 2));

            return Path.Combine(directory, sId);
        }

        private string getBlobReference(Guid id) {
            var blobPath = getBlobPath(id);
            if (!File.Exists(blobPath)) {
                throw new BlobNotFoundException(id);
            }
            return blobPath;
        }

        private string createBlobFile(Guid id) {
            var blobPath = getBlobPath(id);

            var fileInfo = new FileInfo(blobPath);

            if (!fileInfo.Exists) {
                if (!fileInfo.Directory.Exists) {
                    fileInfo.Directory.Create();
                }
                // Creates an empty file and closes the handle right away so later opens are not
                // blocked.
                fileInfo.Create().Dispose();
            }

            return blobPath;
        }

        private string getPartPath(Guid id, int partNumber) {
            var blobPath = getBlobPath(id);

            // NOTE: method similar to S3, see https://stackoverflow.com/a/63253718/742434
            return $"{blobPath}-{partNumber:d6}";
        }

        private string getPartReference(Guid blobId, int partNumber) {
            
            var partPath = getPartPath(blobId, partNumber);
            if (!File.Exists(partPath)) {
                throw new BlobPartNotFoundException(blobId, partNumber);
            }
            return partPath;
        }
    }
}
