/*
 * Buffers everything written to it in a temporary file and uploads that file to the storage
 * provider as one blob when the stream is closed. CreateAsync makes the temp file and opens it for
 * writing, and Write and Flush go straight to that file stream. Close triggers uploadAsync, which
 * flushes and closes the buffer, reopens the file for reading, hands it to the provider's PutAsync
 * and then deletes it. If deletion fails, the resource manager is asked to delete the file later.
 * Reading, seeking and length are not supported.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Threading;

namespace Melsano.Commons.BlobStorage
{
    public class BlobOutputStream: Stream
    {
        private readonly IBlobStorageProvider provider;
        private readonly IBlobStorageResourceManager resourceManager;
        private readonly string folder;
        private readonly string blobName;
        private readonly string bufferFilePath;
        private readonly Stream bufferFileStream;
        /// <summary>
        /// Guards Close so that a second Close after a successful upload does not upload the blob
        /// again.
        /// </summary>
        private bool uploaded = false;

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        /// <summary>
        /// Reports the temp file stream's position, which is the count of bytes buffered so far
        /// because writes only append from offset zero.
        /// </summary>
        public override long Position { get => this.bufferFileStream.Position; set => throw new NotSupportedException(); }

        public static async Task<Stream> CreateAsync(
            IBlobStorageProvider provider,
            IBlobStorageResourceManager resourceManager,
            string folder, string blobName)
        {
            // Yields first so the rest of the method runs as a continuation instead of
            // synchronously inside the caller.
            await Task.Yield();
            // GetTempFileName creates an empty file with a unique name, so OpenWrite starts
            // writing at offset zero.
            var bufferFilePath = Path.GetTempFileName();
            var bufferFileStream = File.OpenWrite(bufferFilePath);
            return new BlobOutputStream(provider, resourceManager, folder, blobName, bufferFilePath, bufferFileStream);
        }

        private BlobOutputStream(
            IBlobStorageProvider provider,
            IBlobStorageResourceManager resourceManager,
            string folder, string blobName,
            string bufferFilePath, Stream bufferFileStream)
        {
            this.provider = provider;
            this.resourceManager = resourceManager;
            this.folder = folder;
            this.blobName = blobName;
            this.bufferFilePath = bufferFilePath;
            this.bufferFileStream = bufferFileStream;
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
           this.bufferFileStream.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return bufferFileStream.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void Flush()
        {
            this.bufferFileStream.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return this.bufferFileStream.FlushAsync(cancellationToken);
        }

        public override void Close()
        {
            base.Close();
            if (!this.uploaded)
            {
                // Close is synchronous, so the async upload runs on the thread pool and Close
                // blocks until it ends; an exception from the upload propagates here and leaves
                // uploaded false.
                Task.Run(async () => await this.uploadAsync()).GetAwaiter().GetResult();
                this.uploaded = true;
            }
        }

        private async Task uploadAsync()
        {
            await this.bufferFileStream.FlushAsync();
            // The write handle is closed before File.OpenRead opens the same file for the
            // provider.
            this.bufferFileStream.Close();
            using (var bufferFile = File.OpenRead(this.bufferFilePath))
            {
                await this.provider.PutAsync(this.folder, this.blobName, bufferFile);
            }

            try
            {
                File.Delete(this.bufferFilePath);
            }
            catch
            {
                // Any deletion error is swallowed and the path is handed to the resource manager
                // instead.
                this.resourceManager.ScheduleFileDeletion(this.bufferFilePath);
            }
        }
    }
}
