/*
 * Keeps a database record (StoredBlob) for each blob and moves the content through the pluggable
 * IBlobStorageService. New records are created and saved in a fresh context from the factory
 * before any upload, then marked Ready or Error and saved again whatever the outcome, and only
 * afterwards attached to the caller's context. Encrypted variants wrap the input in an encrypting
 * stream and store its IV on the record; reading an encrypted record requires the key and returns
 * a decrypting stream. Multipart uploads hash and encrypt each part separately, and the final call
 * commits the parts and can verify the whole plaintext. Cleanup removes unreferenced, expired
 * records page by page, deleting the stored content before removing each row.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    public class BlobStorage {

        /// <summary>
        /// Used when BlobCreationOptions.KeepAlive is null.
        /// </summary>
        static readonly TimeSpan DefaultKeepAlive = TimeSpan.FromMinutes(5);

        const int CleanupPageSize = 10;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each call yields a new context; every method that opens one disposes it before
        /// returning.
        /// </summary>
        private readonly Func<IBlobStoreContext> ContextFactory;

        /// <summary>
        /// Must be set before storing, reading or cleaning up; IsReady reports whether it is.
        /// </summary>
        public IBlobStorageService Service { get; set; }

        /// <summary>
        /// Gets whether an IBlobStorageService instance is set
        /// </summary>
        public bool IsReady => Service != null;

        public BlobStorage(Func<IBlobStoreContext> contextFactory) {
            ContextFactory = contextFactory;
        }

        /// <summary>
        /// Creates only the record, without content. The record is saved in its own context, so it
        /// persists even when the caller's context is never saved. With a null dbContext, the saved
        /// record is still not returned.
        /// </summary>
        public async Task<StoredBlob> CreateAsync(IBlobStoreContext dbContext, BlobCreationOptions options) {
            if (options == null) {
                throw new ArgumentNullException(nameof(options));
            }

            StoredBlob blob;
            using (var isolatedContext = OpenContext()) {
                blob = create(isolatedContext, options);
                await isolatedContext.SaveChangesAsync();
            }

            if (dbContext == null) {
                return null;
            }

            // Attach makes the caller's context track the record that was just saved; the isolated
            // context is already disposed.
            blob = dbContext.StoredBlobs.Attach(blob);

            // Cleanup only deletes records whose ReferenceCount is 0, so registering a reference
            // here keeps the new record out of it.
            if (options.AutoReference) {
                blob.RegisterReference();
            }

            return blob;
        }

        public async Task<StoredBlob> GetReferenceAsync(IBlobStoreContext dbContext, Guid id) {
            // FindAsync returns an entity the context already tracks before querying the database.
            var blob = await dbContext.StoredBlobs.FindAsync(id);
            if (blob == null) {
                throw new BlobNotFoundException(id);
            }
            return blob;
        }

        public async Task<StoredBlob> StoreAsync(IBlobStoreContext dbContext, byte[] content, BlobCreationOptions options) {
            using (MemoryStream buffer = new MemoryStream(content)) {
                return await StoreAsync(dbContext, buffer, options);
            }
        }

        public async Task<StoredBlob> StoreAsync(IBlobStoreContext dbContext, Stream stream, BlobCreationOptions options) {
            return await storeAsync(dbContext, stream, options);
        }

        public async Task<StoredBlob> StoreEncryptedAsync(IBlobStoreContext dbContext, byte[] content, byte[] key, BlobCreationOptions options) {
            using (var buffer = new MemoryStream(content)) {
                return await StoreEncryptedAsync(dbContext, buffer, key, options);
            }
        }

        public async Task<StoredBlob> StoreEncryptedAsync(IBlobStoreContext dbContext, Stream stream, byte[] key, BlobCreationOptions options) {
            byte[] iv;
            // Reading from encrPass yields ciphertext of the input; the generated IV comes back
            // through the out parameter and is stored on the record so the blob can be decrypted
            // later.
            using (var encrPass = Crypto.GetEncryptingStream(stream, key, CryptoStreamMode.Read, out iv)) {
                return await storeAsync(dbContext, encrPass, options, iv);
            }
        }

        /// <summary>
        /// Creates the database record of the blob file in a isolated context.
        /// </summary>
        private StoredBlob create(IBlobStoreContext dbContext, BlobCreationOptions options) {
            var blob = StoredBlob.Create(dbContext);
            blob.Details = options.Details;
            blob.Filename = options.Filename;
            blob.MimeType = options.MimeType;
            // Keep-alive is measured from creation, e.g. the default makes the record eligible for
            // cleanup five minutes later if unreferenced.
            blob.SetKeepAliveFromNow(options.KeepAlive ?? DefaultKeepAlive);
            return blob;
        }

        private async Task<StoredBlob> storeAsync(IBlobStoreContext dbContext, Stream stream, BlobCreationOptions options, byte[] iv = null) {
            if (options == null) {
                throw new ArgumentNullException(nameof(options));
            }

            StoredBlob blob;

            using (var isolatedContext = OpenContext()) {
                blob = create(isolatedContext, options);
                blob.IV = iv;
                // The record is saved before the upload, so a failed or interrupted upload still
                // leaves a row behind.
                await isolatedContext.SaveChangesAsync();

                try {
                    await Service.UploadAsync(blob.Id, stream);
                    // Size is read back from the service rather than from the stream, which may
                    // not be seekable; for encrypted blobs it is the stored ciphertext length.
                    blob.Size = await Service.GetSizeAsync(blob.Id);
                    blob.State = StoredBlobState.Ready;
                } catch {
                    blob.State = StoredBlobState.Error;
                    throw;
                } finally {
                    // Runs on success and failure alike, so the row ends as Ready or Error before
                    // the exception propagates.
                    await isolatedContext.SaveChangesAsync();
                }
            }

            if (dbContext == null) {
                return null;
            }

            blob = dbContext.StoredBlobs.Attach(blob);

            if (options.AutoReference) {
                // This change is saved only when the caller saves dbContext.
                blob.ReferenceCount = 1;
            }

            return blob;
        }

        public async Task OverwriteAsync(IBlobStoreContext dbContext, StoredBlob file, byte[] content) {
            using (var buffer = new MemoryStream(content)) {
                await OverwriteAsync(dbContext, file, buffer);
            }
        }

        public async Task OverwriteAsync(IBlobStoreContext dbContext, StoredBlob file, Stream stream) {
            await overwriteAsync(dbContext, file, stream);
        }

        public async Task OverwriteEncryptedAsync(IBlobStoreContext dbContext, StoredBlob file, byte[] content, byte[] key) {
            using (var buffer = new MemoryStream(content)) {
                await OverwriteEncryptedAsync(dbContext, file, buffer, key);
            }
        }

        public async Task OverwriteEncryptedAsync(IBlobStoreContext dbContext, StoredBlob file, Stream stream, byte[] key) {
            // Initialization vector
            byte[] iv;
            using (var encrPass = Crypto.GetEncryptingStream(stream, key, CryptoStreamMode.Read, out iv)) {
                await overwriteAsync(dbContext, file, encrPass, iv);
            }
        }

        /// <summary>
        /// Loads the record by id in a fresh context, so an unknown id throws BlobNotFoundException
        /// before anything is uploaded. The content replaces the existing blob under the same key,
        /// and on success IV becomes the new IV, or null for a plain overwrite.
        /// </summary>
        private async Task overwriteAsync(IBlobStoreContext dbContext, StoredBlob blob, Stream stream, byte[] iv = null) {

            using (var isolatedContext = OpenContext()) {

                var isolatedFile = await GetReferenceAsync(isolatedContext, blob.Id);

                try {
                    await Service.UploadAsync(isolatedFile.Id, stream);
                    isolatedFile.Size = await Service.GetSizeAsync(isolatedFile.Id);
                    isolatedFile.State = StoredBlobState.Ready;
                    isolatedFile.IV = iv;
                } catch {
                    isolatedFile.State = StoredBlobState.Error;
                    throw;
                } finally {
                    await isolatedContext.SaveChangesAsync();
                }

                // dbContext must be a DbContext; the cast runs only after the new state is saved.
                // The caller's context gets the saved values as both current and original values
                // for these columns.
                var dbFileEntry = ((DbContext)dbContext).Entry(blob);
                dbFileEntry.Property(sf => sf.Size).CurrentValue = isolatedFile.Size;
                dbFileEntry.Property(sf => sf.StateCode).CurrentValue = isolatedFile.StateCode;
                dbFileEntry.Property(sf => sf.IV).CurrentValue = isolatedFile.IV;
                // With original values equal to the current ones, the caller's context sees no
                // change in these columns and does not write them again.
                dbFileEntry.Property(sf => sf.Size).OriginalValue = isolatedFile.Size;
                dbFileEntry.Property(sf => sf.StateCode).OriginalValue = isolatedFile.StateCode;
                dbFileEntry.Property(sf => sf.IV).OriginalValue = isolatedFile.IV;
            }
        }

        /// <summary>
        /// An existing file is overwritten and options is ignored; otherwise a new blob is stored,
        /// which returns null when dbContext is null.
        /// </summary>
        public async Task<StoredBlob> StoreOrOverwriteAsync(IBlobStoreContext dbContext, StoredBlob file, byte[] content, BlobCreationOptions options) {
            if (file != null) {
                await OverwriteAsync(dbContext, file, content);
            } else {
                file = await StoreAsync(dbContext, content, options);
            }
            return file;
        }

        public async Task<StoredBlob> StoreOrOverwriteAsync(IBlobStoreContext dbContext, StoredBlob file, Stream stream, BlobCreationOptions options) {
            if (file != null) {
                await OverwriteAsync(dbContext, file, stream);
            } else {
                file = await StoreAsync(dbContext, stream, options);
            }
            return file;
        }

        public async Task<StoredBlob> StoreOrOverwriteEncryptedAsync(IBlobStoreContext dbContext, StoredBlob file, byte[] content, byte[] key, BlobCreationOptions options) {
            if (file != null) {
                await OverwriteEncryptedAsync(dbContext, file, content, key);
            } else {
                file = await StoreEncryptedAsync(dbContext, content, key, options);
            }
            return file;
        }

        public async Task<StoredBlob> StoreOrOverwriteEncryptedAsync(IBlobStoreContext dbContext, StoredBlob file, Stream stream, byte[] key, BlobCreationOptions options) {
            if (file != null) {
                await OverwriteEncryptedAsync(dbContext, file, stream, key);
            } else {
                file = await StoreEncryptedAsync(dbContext, stream, key, options);
            }
            return file;
        }

        /// <summary>
        /// Reads the blob content into memory as an array of bytes
        /// </summary>
        public async Task<byte[]> GetContentAsync(StoredBlob blob, byte[] key = null) {
            // Loads the whole blob into memory, decrypted when the record has an IV and a key is
            // given.
            using (var buffer = new MemoryStream()) {
                using (var stream = await OpenReadAsync(blob, key)) {
                    await stream.CopyToAsync(buffer);
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// The content is read before the isolated context is disposed.
        /// </summary>
        public async Task<byte[]> GetContentAsync(Guid id, byte[] key = null) {
            using (var isolatedContext = OpenContext()) {
                var blob = await GetReferenceAsync(isolatedContext, id);
                return await GetContentAsync(blob, key);
            }
        }

        /// <summary>
        /// Opens the blob content for reading
        /// </summary>
        public async Task<Stream> OpenReadAsync(StoredBlob blob, byte[] key = null) {
            // An encrypted record without a key throws; for an unencrypted record any key is
            // ignored.
            if (blob.IV != null && key == null) {
                throw new InvalidOperationException(
                    String.Format("In order to read the blob {0}, which is encrypted, you must present its encryption key", blob.Id));
            }
            var outputStream = await Service.OpenReadAsync(blob.Id);
            if (blob.IV == null) {
                return outputStream;
            }
            // The inner stream is encrypted; create a decrypting stream.
            return Crypto.GetDecryptingStream(outputStream, key, blob.IV, CryptoStreamMode.Read);
        }

        /// <summary>
        /// The record is only needed to find the IV, so the returned stream stays usable after the
        /// context is disposed.
        /// </summary>
        public async Task<Stream> OpenReadAsync(Guid id, byte[] key = null) {
            using (var isolatedContext = OpenContext()) {
                var blob = await GetReferenceAsync(isolatedContext, id);
                return await OpenReadAsync(blob, key);
            }
        }

        public async Task<bool> CheckIfEmptyAsync() {
            using (var isolatedContext = OpenContext()) {
                // True only when no StoredBlob rows exist at all.
                return !await isolatedContext.StoredBlobs.AnyAsync();
            }
        }

        /// <summary>
        /// Delete unreferenced files whose keep alive is in the past
        /// </summary>
        public async Task CleanupAsync(ApplicationDbContext dbContext, CancellationToken ct) {
            int removedFiles = 0;
            int errors = 0;
            var utcNow = DateTime.UtcNow; // Give all queries the same reference time 

            List<StoredBlob> blobsToRemove;
            // Each pass takes up to 10 eligible rows and saves its removals before the next query,
            // so removed rows drop out of later pages. The loop ends when a page is empty or
            // cancellation is requested; the token is checked only between pages.
            do {
                blobsToRemove = dbContext.StoredBlobs
                    .Where(so => so.StateCode != "E"
                        && so.ReferenceCount == 0
                        && (so.KeepAliveUntilUtc == null || utcNow > so.KeepAliveUntilUtc))
                    .Take(CleanupPageSize)
                    .ToList();
                foreach (var blob in blobsToRemove) {
                    try {
                        // The content is deleted first; only if that succeeds is the row removed.
                        // A failure keeps the row and marks it Error.
                        await Service.DeleteAsync(blob.Id);
                        dbContext.StoredBlobs.Remove(blob);
                        removedFiles++;
                    } catch (Exception ex) {
                        logger.Warn(ex, "Exception while deleting abandoned file {0}, updating its state", blob.Id);
                        blob.State = StoredBlobState.Error;
                        errors++;
                    }
                }
                await dbContext.SaveChangesAsync();
            } while (blobsToRemove.Any() && !ct.IsCancellationRequested);

            // Nothing is logged when no files were removed and no errors occurred.
            if (removedFiles > 0 && errors == 0) {
                logger.Debug("Storage cleanup removed {0} files", removedFiles);
            } else if (errors > 0) {
                logger.Debug("Storage cleanup removed {0} files ({1} errors)", removedFiles, errors);
            }
        }

        private IBlobStoreContext OpenContext() {
            return ContextFactory();
        }

        /// <summary>
        /// <para>
        /// Receives a byte array containing the encrypted or plaintext bytes of a blob part and uploads it 
        /// to the blob service.
        /// </para>
        /// <para>
        /// Returns a string containing the "ETag" of the uploaded part; this should be sent in the EndMultipartUpload method.
        /// </para>
        /// </summary>
        public async Task<string> UploadEncryptedPartAsync(StoredBlob blob, int partNumber, Stream partStream, byte[] key, byte[] partMD5) {
            // The part flows through three read stages: md5_1 hashes the incoming plaintext, the
            // part-encrypting stream encrypts it using the part size, part number, key and the
            // record's IV, and md5_2 hashes the resulting ciphertext. The whole encrypted part is
            // held in memory.
            using (var buffer = new MemoryStream()) {
                var md5_1 = new MD5CryptoServiceProvider();
                var md5_2 = new MD5CryptoServiceProvider();
                using (var decStream1 = new CryptoStream(partStream, md5_1, CryptoStreamMode.Read)) {
                    using (var decStream2 = Crypto.GetEncryptingPartStream(decStream1, Service.PartSize, partNumber, key, blob.IV, CryptoStreamMode.Read)) {
                        using (var decStream3 = new CryptoStream(decStream2, md5_2, CryptoStreamMode.Read)) {
                            decStream3.CopyTo(buffer);
                        }
                    }
                }

                // partMD5 is compared with the plaintext hash, so a part damaged on its way in is
                // rejected before it is uploaded. Both hashes are read only after their streams
                // have been read to the end and closed.
                if (partMD5 != null && !partMD5.SequenceEqual(md5_1.Hash)) {
                    throw new BlobPartCorruptedException(blob.Id, partNumber);
                }

                // Send encrypted part
                buffer.Seek(0, SeekOrigin.Begin);
                // The ciphertext hash lets the service check the part it receives.
                return await Service.UploadPartAsync(blob.Id, blob.UploadTicket, partNumber, buffer, md5_2.Hash);
            }
        }

        /// <summary>
        /// Receives the list of part "ETags" and ends the upload on Blob Service, concluding the upload.
        /// </summary>
        /// <param name="completeMD5">
        /// Optional argument containing the MD5 hash of the complete plaintext (not encrypted) blob. 
        /// If specified, verifies the blob against this MD5 after it is stored on the Blob storage.
        /// </param>
        public async Task EndMultipartUploadAsync(StoredBlob blob, IEnumerable<string> partETags, byte[] key, byte[] completeMD5 = null) {
            // Only the isolated record gets the new Size and State; the caller's blob instance
            // keeps its earlier values.
            using (var isolatedContext = OpenContext()) {
                var isolatedFile = await GetReferenceAsync(isolatedContext, blob.Id);
                try {

                    // Tell blob service to end upload
                    var partNumber = 0;
                    var parts = new System.Collections.Generic.List<UploadPart>();
                    foreach (var etag in partETags) {
                        // Part numbers are assigned from 0 in enumeration order, so the ETags must
                        // be listed in the same order as the part numbers used during upload.
                        parts.Add(new UploadPart(partNumber++, etag));
                    }

                    await Service.EndMultipartUploadAsync(blob.Id, blob.UploadTicket, parts);


                    // If specified, verify MD5 hash of whole file
                    if (completeMD5 != null) {
                        byte[] actualHash;
                        using (var encryptedStream = await Service.OpenReadAsync(blob.Id)) {
                            using (var decStream = Crypto.GetDecryptingStream(encryptedStream, key, blob.IV, CryptoStreamMode.Read)) {
                                actualHash = (new MD5CryptoServiceProvider()).ComputeHash(decStream);
                            }
                        }
                        if (!completeMD5.SequenceEqual(actualHash)) {
                            throw new BlobCorruptedException(blob.Id);
                        }
                    }

                    // This is the stored length, which for encrypted content is the ciphertext
                    // size.
                    isolatedFile.Size = await Service.GetSizeAsync(isolatedFile.Id);
                    isolatedFile.State = StoredBlobState.Ready;
                } catch {
                    isolatedFile.State = StoredBlobState.Error;
                    throw;
                } finally {
                    // A failed commit, a hash mismatch or a size lookup error leaves the row saved
                    // in the Error state.
                    await isolatedContext.SaveChangesAsync();
                }
            }
        }
    }
}
