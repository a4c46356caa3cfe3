/*
 * Encrypts and decrypts the content that follows a fixed-length header, using AES in counter mode,
 * and exposes that content as a stream whose position 0 is the first byte after the header. Each
 * keystream block (the pad) is made by AES in ECB mode from the block index, written little-endian
 * and XORed with the nonce. Data is XORed with the pad byte by byte, so the same read and write
 * paths serve both directions. Reads, writes and seeks all move the virtual position and rebuild
 * the pad for it. Every transfer is cut into steps that never cross a block boundary.
 */
using System.Security.Cryptography;

namespace Melsano.TelreTo.Site;

public class AesCtrStream : Stream {

  private const int BlockSize = 16;

  /// <summary>
  /// Scratch block. It first holds the counter while the pad is built, then the data bytes being
  /// transformed; in each step only the range starting at padOffset carries data.
  /// </summary>
  private readonly byte[]        buffer = new byte[BlockSize];
  /// <summary>
  /// Keystream block for the block that contains virtualPosition.
  /// </summary>
  private readonly byte[]           pad = new byte[BlockSize];

  private readonly Stream underlyingStream;
  /// <summary>
  /// Bytes before the content in the underlying stream; Length, SetLength and Seek shift content
  /// offsets by this amount.
  /// </summary>
  private readonly int        headerLength;
  /// <summary>
  /// Must hold at least 16 bytes, because all 16 are XORed into the counter block.
  /// </summary>
  private readonly byte[]             nonce;
  private readonly bool          leaveOpen;

  private readonly Aes               aes;
  /// <summary>
  /// Single-block AES encryptor used only to make pads, which is why decryption needs no decryptor.
  /// </summary>
  private readonly ICryptoTransform cipher;

  private long virtualPosition;
  /// <summary>
  /// Offset of virtualPosition inside its block, from 0 to 15; the next step starts at this pad
  /// byte.
  /// </summary>
  private int  padOffset;

  public AesCtrStream(Stream underlyingStream, int headerLength, byte[] contentEncryptionKey, byte[] nonce, bool leaveOpen = false) {
    this.underlyingStream = underlyingStream;
    this.headerLength     = headerLength;
    this.nonce            = nonce;
    this.leaveOpen        = leaveOpen;

    aes           = Aes.Create();
    aes.Mode      = CipherMode.ECB;
    aes.Key       = contentEncryptionKey;
    cipher        = aes.CreateEncryptor();

    // The pad is built for content position 0 without seeking the underlying stream, so the
    // keystream lines up only if that stream already sits just after the header.
    setVirtualPosition(0);
  }

  #region Properties

  public override bool CanRead => underlyingStream.CanRead;

  public override bool CanSeek => underlyingStream.CanSeek;

  public override bool CanWrite => underlyingStream.CanWrite;

  public override long Length {
    // Example: a 100-byte underlying stream with a 32-byte header reports a length of 68.
    get { return underlyingStream.Length - headerLength; }
  }

  public override long Position {
    get { return virtualPosition; }
    set { Seek(value, SeekOrigin.Begin); }
  }

  #endregion

  #region Methods

  public override void SetLength(long value) {
    underlyingStream.SetLength(value + headerLength);
  }

  public override int Read(byte[] destination, int offset, int count) {
    return Read(destination.AsSpan(offset, count));
  }

  public override int Read(Span<byte> destination) {
    int readCount = 0;
    while (readCount < destination.Length) {
      // A step ends at the end of the request or the end of the current block, whichever comes
      // first. Example: at position 37 (block 2, padOffset 5), a 20-byte read takes 11 bytes to
      // reach position 48, then 9 bytes from block 3.
      int desiredStepLen = Math.Min(destination.Length - readCount, BlockSize - padOffset);
      // Ciphertext lands at its own offset in the block so that it lines up with the matching pad
      // bytes.
      int stepLen = underlyingStream.Read(buffer.AsSpan(padOffset, desiredStepLen));
      if (stepLen > 0) {
        encryptDecryptBuffer();
        buffer.AsSpan(padOffset, stepLen).CopyTo(destination[readCount..]);
        readCount += stepLen;
        advanceVirtualPosition(stepLen);
      }
      // A short underlying read ends the call, so fewer bytes than requested can be returned; a
      // return of 0 means nothing was read.
      if (stepLen < desiredStepLen) break;
    }
    return readCount;
  }

  public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
    return await ReadAsync(buffer.AsMemory(offset, count), cancellationToken);
  }

  /// <summary>
  /// Same stepping as the synchronous Read. Because buffer and pad are shared, calls must not
  /// overlap.
  /// </summary>
  public override async ValueTask<int> ReadAsync(Memory<byte> destination, CancellationToken cancellationToken = default) {
    int readCount = 0;
    while (readCount < destination.Length) {
      int desiredStepLen = Math.Min(destination.Length - readCount, BlockSize - padOffset);
      int stepLen = await underlyingStream.ReadAsync(buffer.AsMemory(padOffset, desiredStepLen), cancellationToken);
      if (stepLen > 0) {
        encryptDecryptBuffer();
        buffer.AsMemory(padOffset, stepLen).CopyTo(destination[readCount..]);
        readCount += stepLen;
        advanceVirtualPosition(stepLen);
      }
      if (stepLen < desiredStepLen) break;
    }
    return readCount;
  }

  public override void Write(byte[] source, int offset, int count) {
    Write(source.AsSpan(offset, count));
  }

  public override void Write(ReadOnlySpan<byte> source) {
    var writeCount = 0;
    while (writeCount < source.Length) {
      // Plaintext is placed at padOffset, XORed with the pad, and only that slice is written, so
      // each step writes exactly what it consumed.
      int stepLen = Math.Min(source.Length - writeCount, BlockSize - padOffset);
      source.Slice(writeCount, stepLen).CopyTo(buffer.AsSpan(padOffset));
      encryptDecryptBuffer();
      underlyingStream.Write(buffer.AsSpan(padOffset, stepLen));
      writeCount += stepLen;
      advanceVirtualPosition(stepLen);
    }
  }

  public override async Task WriteAsync(byte[] source, int offset, int count, CancellationToken cancellationToken) {
    await WriteAsync(source.AsMemory(offset, count), cancellationToken);
  }

  public override async ValueTask WriteAsync(ReadOnlyMemory<byte> source, CancellationToken cancellationToken = default) {
    int writeCount = 0;
    while (writeCount < source.Length) {
      int stepLen = Math.Min(source.Length - writeCount, BlockSize - padOffset);
      source.Slice(writeCount, stepLen).CopyTo(buffer.AsMemory(padOffset));
      encryptDecryptBuffer();
      await underlyingStream.WriteAsync(buffer.AsMemory(padOffset, stepLen), cancellationToken);
      writeCount += stepLen;
      advanceVirtualPosition(stepLen);
    }
  }

  public override long Seek(long offset, SeekOrigin origin) {
    // Only SeekOrigin.Begin offsets are shifted past the header; Current and End offsets pass
    // through unchanged. Example: with a 32-byte header, Seek(10, Begin) moves the underlying
    // stream to 42 and reports 10.
    long underlyingPosition = underlyingStream.Seek(offset + (origin == SeekOrigin.Begin ? headerLength : 0), origin);
    setVirtualPosition(underlyingPosition - headerLength);
    return virtualPosition;
  }

  private void advanceVirtualPosition(int increment) {
    setVirtualPosition(virtualPosition + increment);
  }

  /// <summary>
  /// Builds the pad for a position: the block index goes little-endian into the first 8 bytes, the
  /// remaining bytes are zero, the block is XORed with the nonce and then encrypted. This runs
  /// after every step, so even steps inside one block re-encrypt the counter, and it also clears
  /// buffer.
  /// </summary>
  private void setVirtualPosition(long newVirtualPosition) {
    virtualPosition = newVirtualPosition;
    Array.Clear(buffer);
    var blocksWOffset = (ulong)(virtualPosition / BlockSize);
    AppBitConverter.WriteBytesLittleEndian(buffer, blocksWOffset);
    transformBuffer(nonce);
    cipher.TransformBlock(buffer, 0, BlockSize, pad, 0);
    padOffset = (int)(virtualPosition % BlockSize);
  }

  /// <summary>
  /// XOR is its own inverse, so this both encrypts plaintext and decrypts ciphertext.
  /// </summary>
  private void encryptDecryptBuffer() {
    transformBuffer(pad);
  }

  /// <summary>
  /// XORs all 16 buffer bytes; bytes outside the current step are never copied out.
  /// </summary>
  private void transformBuffer(byte[] argument) {
    for (int i = 0 ; i < BlockSize ; i++) {
      buffer[i] = (byte)(buffer[i] ^ argument[i]);
    }
  }

  public override void Flush() {
    underlyingStream.Flush();
  }

  protected override void Dispose(bool disposing) {
    if (disposing) {
      // The cipher objects are always released, but the underlying stream is released only when
      // leaveOpen is false.
      if (!leaveOpen) {
        underlyingStream.Dispose();
      }
      cipher.Dispose();
      aes.Dispose();
    }
  }

  #endregion

}
