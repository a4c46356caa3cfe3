/*
 * Stores blobs as Azure block blobs in one container, addressing each by a Guid-derived key. The
 * constructor parses an "account;key;container" string, connects over HTTPS, creates the container
 * if needed and switches off public access, so construction makes network calls. Multipart uploads
 * need no session: each part is put as an uncommitted block whose id comes from its part number,
 * and the end call commits the blocks in the order given. Reading, deleting and size lookups first
 * check that the blob exists and throw BlobNotFoundException if it does not.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    public class AzureStorageService : IBlobStorageService {

        /// <summary>
        /// 2097152 is 2 × 1024 × 1024 bytes; BlobStorage passes this size to its per-part
        /// encrypting stream.
        /// </summary>
        public int PartSize => 2097152; // 2 MB

        private CloudBlobClient BlobClient;
        private CloudBlobContainer BlobContainer;

        public AzureStorageService(string configuration) {

            // With "acct;secret;files", credentials are built from "acct" and "secret", and the
            // container is "files".
            ParseConfiguration(configuration, out StorageCredentials credentials, out string container);
            var storageAccount = new CloudStorageAccount(credentials, useHttps: true);

            BlobClient = storageAccount.CreateCloudBlobClient();
            BlobContainer = BlobClient.GetContainerReference(container);

            // create azure storage container
            BlobContainer.CreateIfNotExists();

            // keep our container private; blobs are read through the authenticated client
            BlobContainer.SetPermissions(new BlobContainerPermissions() { PublicAccess = BlobContainerPublicAccessType.Off });
        }

        public Task<string> BeginMultipartUploadAsync(Guid id) {
            // Azure blocks need no upload session, so the ticket is empty and later calls ignore
            // it.
            return Task.FromResult("");
        }

        public async Task<string> UploadPartAsync(Guid id, string ticket, int partNumber, Stream partStream, byte[] partMD5) {
            try {
                var blockBlob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
                var blockId = getBlockId(partNumber);
                // Azure takes the content MD5 as Base64 and rejects the block with Md5Mismatch if
                // the received bytes hash differently.
                var contentMD5 = partMD5 != null ? Convert.ToBase64String(partMD5) : null;
                await blockBlob.PutBlockAsync(blockId, partStream, contentMD5);
                // The returned "ETag" is the literal two-character string of a pair of quotes;
                // EndMultipartUploadAsync does not read ETags.
                return "\"\"";
            } catch (StorageException ex) when (ex.RequestInformation?.ExtendedErrorInformation?.ErrorCode == ErrorCodes.Md5Mismatch.ToString()) {
                throw new BlobPartCorruptedException(id, partNumber);
            } catch (Exception ex) {
                throw new BlobStorageException(id, string.Format("Error uploading blob {0} part {1}", id, partNumber), ex);
            }
        }
        
        public async Task EndMultipartUploadAsync(Guid id, string ticket, IEnumerable<UploadPart> parts) {
            try {
                var blockBlob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
                // The committed blob is the listed blocks in this order; uploaded blocks left out
                // of the list do not become part of the blob.
                await blockBlob.PutBlockListAsync(parts.Select(p => getBlockId(p.PartNumber)));
            } catch (Exception ex) {
                throw new BlobStorageException(id, string.Format("Error ending mulitpart upload of blob {0}", id), ex);
            }
        }
        
        public async Task UploadAsync(Guid id, Stream content) {
            var blob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
            // Overwrites any content already at this key.
            await blob.UploadFromStreamAsync(content);
        }

        public async Task<Stream> OpenReadAsync(Guid id) {
            var blockBlob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
            var exists = await blockBlob.ExistsAsync();
            if (!exists) {
                throw new BlobNotFoundException(id);
            }
            var outputStream = await blockBlob.OpenReadAsync();
            return outputStream;
        }

        public async Task DeleteAsync(Guid id) {
            var blockBlob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
            var exists = await blockBlob.ExistsAsync();
            if (!exists) {
                throw new BlobNotFoundException(id);
            }
            await blockBlob.DeleteAsync();
        }

        public async Task<long> GetSizeAsync(Guid id) {
            var blockBlob = BlobContainer.GetBlockBlobReference(getBlobKey(id));
            var exists = await blockBlob.ExistsAsync();
            if (!exists) {
                throw new BlobNotFoundException(id);
            }
            // A fresh blob reference has no properties loaded, so Length is only valid after this
            // fetch.
            await blockBlob.FetchAttributesAsync();
            return blockBlob.Properties.Length;
        }

        // Block ID must be a string encoded in Base64
        static string getBlockId(int partNumber) {
            // BitConverter gives 4 bytes, so every id is 8 Base64 characters; Azure requires
            // equal-length block ids within a blob. On a little-endian machine, part 1 becomes
            // bytes 01 00 00 00, encoded as "AQAAAA==".
            return Convert.ToBase64String(BitConverter.GetBytes(partNumber));
        }

        /// <summary>
        /// Null or empty input gets its own message; any failure while splitting or building
        /// credentials, such as fewer than three segments, becomes "Invalid Azure Configuration".
        /// Segments after the third are ignored.
        /// </summary>
        private static void ParseConfiguration(string config, out StorageCredentials credentials, out string container) {
            if (string.IsNullOrEmpty(config)) {
                // Azure not configured
                throw new Exception("Azure is not configured");
            }
            try {
                var parts = config.Split(';');
                credentials = new StorageCredentials(parts[0], parts[1]);
                container = parts[2];
            } catch {
                // Malformed configuration
                throw new Exception("Invalid Azure Configuration");
            }
        }

        /// <summary>
        /// For the id "1a2b3c4d-…", the key is "1a/2b/1a2b3c4d-…", spreading blobs over two levels
        /// of prefix folders.
        /// </summary>
        private static string getBlobKey(Guid id) {
            var strId = id.ToString();
            return $"{strId.Substring(0, 2)}/{strId.Substring(2, 2)}/{strId}";
        }

        private enum ErrorCodes { Md5Mismatch };
    }
}
