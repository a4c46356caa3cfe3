/*
 * Wraps a stream so that the bytes after a fixed-length header are AES-CTR encrypted on write and
 * decrypted on read, with position, length and seeks counted from the end of the header. The
 * keystream block for each 16-byte block index is the ECB encryption of that index XORed with the
 * nonce, and XORing data with it both encrypts and decrypts. Read, Write and their async forms
 * move through the data in steps that never cross a block boundary, and each step advances a
 * virtual position that recomputes the pad. Because the buffer and pad are shared instance state,
 * calls must not overlap.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site
{
    public class AesCtrStream : Stream
    {
        private const int BlockSize = 16; // AES block size in bytes
        /// <summary>
        /// Scratch block: it holds the counter input while a pad is derived, then the data slice
        /// being transformed.
        /// </summary>
        private readonly byte[] buffer = new byte[BlockSize];
        /// <summary>
        /// Keystream block for the block that contains virtualPosition.
        /// </summary>
        private readonly byte[] pad = new byte[BlockSize];
        private readonly Stream underlyingStream;
        private readonly int headerLength;
        /// <summary>
        /// Indexes 0 to 15 are read when a pad is derived, so the nonce must hold at least 16
        /// bytes.
        /// </summary>
        private readonly byte[] nonce;
        private readonly bool leaveOpen;
        private readonly Aes aes;
        private readonly ICryptoTransform cipher;

        private long virtualPosition;
        /// <summary>
        /// Offset of virtualPosition inside its block, which is also the index of the pad byte for
        /// the next data byte.
        /// </summary>
        private int padOffset;

        public AesCtrStream(Stream underlyingStream, int headerLength, byte[] contentEncryptionKey, byte[] nonce, bool leaveOpen = false)
        {
            this.underlyingStream = underlyingStream;
            this.headerLength = headerLength;
            this.nonce = nonce;
            this.leaveOpen = leaveOpen;

            aes = Aes.Create();
            // ECB on a single block serves only to produce keystream, so one encryptor handles
            // both directions.
            aes.Mode = CipherMode.ECB;
            aes.Key = contentEncryptionKey;

            cipher = aes.CreateEncryptor();

            // The virtual position starts at 0 and the underlying stream is not moved, so the
            // first read or write acts wherever that stream currently stands.
            setVirtualPosition(0);
        }


        public override bool CanRead => underlyingStream.CanRead;
        public override bool CanSeek => underlyingStream.CanSeek;
        public override bool CanWrite => underlyingStream.CanWrite;
        /// <summary>
        /// Counts only the bytes after the header; SetLength adds the header back.
        /// </summary>
        public override long Length => underlyingStream.Length - headerLength;

        public override void SetLength(long value)
        {
            underlyingStream.SetLength(value + headerLength);
        }

        public override int Read(byte[] destination, int offset, int count)
            => Read(destination.AsSpan(offset, count));

        public override int Read(Span<byte> destination)
        {
            var read = 0;
            while (read < destination.Length)
            {
                // Each step stops at the block end so that one pad covers it. At position 37
                // (counter 2, padOffset 5), a 20-byte read takes 11 bytes; position 48 then starts
                // counter 3 at offset 0 for the other 9.
                var desiredStepLen = Math.Min(destination.Length - read, BlockSize - padOffset);
                var stepLen = underlyingStream.Read(buffer.AsSpan(padOffset, desiredStepLen));
                if (stepLen > 0)
                {
                    // The whole buffer is XORed, but only the freshly read slice at padOffset is
                    // copied out.
                    encryptDecryptBuffer();
                    var bufferSpan = buffer.AsSpan(padOffset, stepLen);
                    bufferSpan.CopyTo(destination.Slice(read));
                    read += stepLen;
                    advanceVirtualPosition(stepLen);
                }
                // A short read from the underlying stream ends the call and returns what has been
                // decrypted so far, which may be zero.
                if (stepLen < desiredStepLen)
                {
                    return read; // EOF
                }
            }
            return read;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            => await ReadAsync(buffer.AsMemory(offset, count), cancellationToken);

        public override async ValueTask<int> ReadAsync(Memory<byte> destination, CancellationToken cancellationToken = default)
        {
            var readCount = 0;
            while (readCount < destination.Length)
            {
                var desiredStepLen = Math.Min(destination.Length - readCount, BlockSize - padOffset);
                var stepLen = await underlyingStream.ReadAsync(buffer.AsMemory(padOffset, desiredStepLen), cancellationToken);
                if (stepLen > 0)
                {
                    encryptDecryptBuffer();
                    var bufferSpan = buffer.AsMemory(padOffset, stepLen);
                    bufferSpan.CopyTo(destination.Slice(readCount));
                    readCount += stepLen;
                    advanceVirtualPosition(stepLen);
                }
                if (stepLen < desiredStepLen)
                    return readCount; // EOF
            }
            return readCount;
        }

        public override void Write(byte[] source, int offset, int count)
            => Write(source.AsSpan(offset, count));

        public override void Write(ReadOnlySpan<byte> source)
        {
            var written = 0;
            while (written < source.Length)
            {
                var desiredStepLen = Math.Min(source.Length - written, BlockSize - padOffset);
                // Plaintext goes into the buffer at padOffset so it lines up with the matching pad
                // bytes before the XOR.
                source.Slice(written, desiredStepLen).CopyTo(buffer.AsSpan(padOffset));
                encryptDecryptBuffer();
                underlyingStream.Write(buffer.AsSpan(padOffset, desiredStepLen));
                written += desiredStepLen;
                advanceVirtualPosition(desiredStepLen);
            }
        }

        public override async Task WriteAsync(byte[] source, int offset, int count, CancellationToken cancellationToken)
            => await WriteAsync(source.AsMemory(offset, count), cancellationToken);

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> source, CancellationToken cancellationToken = default)
        {
            var writeCount = 0;
            while (writeCount < source.Length)
            {
                var stepLen = Math.Min(source.Length - writeCount, BlockSize - padOffset);
                source.Slice(writeCount, stepLen).CopyTo(buffer.AsMemory(padOffset));
                encryptDecryptBuffer();
                await underlyingStream.WriteAsync(buffer.AsMemory(padOffset, stepLen), cancellationToken);
                writeCount += stepLen;
                advanceVirtualPosition(stepLen);
            }
        }

        public override long Position { get => virtualPosition; set => Seek(value, SeekOrigin.Begin); }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Only Begin is shifted by the header, because Current and End already refer to
            // underlying positions. With a 32-byte header, Seek(10, Begin) moves the underlying
            // stream to 42 and returns 10.
            var pos = underlyingStream.Seek(offset + (origin == SeekOrigin.Begin ? headerLength : 0), origin);
            setVirtualPosition(pos - headerLength);
            return virtualPosition;
        }

        private void advanceVirtualPosition(int increment)
        {
            setVirtualPosition(virtualPosition + increment);
        }

        private void setVirtualPosition(long newVirtualPosition)
        {
            virtualPosition = newVirtualPosition;

            // Clearing keeps any counter bytes AppBitConverter leaves unwritten at zero before the
            // nonce is mixed in.
            Array.Clear(buffer);
            var cipherCounter = (ulong)(virtualPosition / BlockSize);
            AppBitConverter.WriteBytesLittleEndian(buffer, cipherCounter);
            transformBuffer(nonce);
            cipher.TransformBlock(buffer, 0, BlockSize, pad, 0);

            padOffset = (int)(virtualPosition % BlockSize);
        }

        private void encryptDecryptBuffer()
        {
            transformBuffer(pad);
        }

        private void transformBuffer(byte[] argument)
        {
            for (int i = 0; i < BlockSize; i++)
                buffer[i] = (byte)(buffer[i] ^ argument[i]);
        }


        public override void Flush()
        {
            underlyingStream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The underlying stream is disposed unless leaveOpen is set; the cipher and Aes
                // objects are always disposed.
                if (!leaveOpen)
                    underlyingStream.Dispose();
                cipher.Dispose();
                aes.Dispose();
            }
        }
    }
}
