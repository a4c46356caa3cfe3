/*
 * Wraps a stream and forwards reads, writes, seeks, flushes, length and position to it, while its
 * own Dispose does nothing. Disposing the wrapper therefore leaves the wrapped stream open for its
 * owner.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Passes everything to the wrapped stream but ignores Dispose/Close, so a consumer (e.g. an SDK) cannot close the caller's stream.
    /// </summary>
    public class NonDisposingStream : Stream
    {
        /// <summary>
        /// Not owned by the wrapper; whoever created it must still dispose it.
        /// </summary>
        private readonly Stream inner;

        public NonDisposingStream(Stream inner) => this.inner = inner;

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => inner.CanSeek;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => inner.Length;
        public override long Position { get => inner.Position; set => inner.Position = value; }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        /// <summary>
        /// Only this async overload is forwarded directly; other async members use the base Stream
        /// implementations.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => inner.ReadAsync(buffer, offset, count, cancellationToken);
        public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
        public override void SetLength(long value) => inner.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        /// <summary>
        /// Stream.Dispose() and Close() both end here, so neither reaches the inner stream.
        /// </summary>
        protected override void Dispose(bool disposing) { }
    }
}
