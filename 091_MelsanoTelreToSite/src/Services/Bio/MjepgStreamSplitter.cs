/*
 * Splits a byte stream of back-to-back JPEG images into single frames with a byte-level state
 * machine and passes each finished frame to the consumer. ProcessAsync fills the caller's buffer
 * chunk by chunk, and processBufferAsync runs processCycleAsync until the chunk is used up. Each
 * cycle does one of four things: skips pending bytes, reads one length-header byte, interprets one
 * marker byte, or scans for the next 0xFF. All parser state lives in fields, so segments and
 * markers may span chunk boundaries. Bytes are copied into outputStream only while a frame is
 * open, so data between an end of image and the next start is dropped.
 */
using Melsano.TelreTo.Api;
using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Splits an MJPEG byte stream into individual JPEG frames, emitting each one as a <see cref="BlobModel"/>.
/// </summary>
public class MjepgStreamSplitter : IDisposable
{
    // https://en.wikipedia.org/wiki/JPEG#Syntax_and_structure
    private const byte JpegMarkerPrefix = 0xFF;
    private const byte JpegRestartMarkerStartCode = 0xD0;
    private const byte JpegRestartMarkerEndCode = 0xD7;
    private const byte JpegEscapeMarkerCode = 0x00;
    private const byte JpegTestMarkerCode = 0x01;
    private const byte JpegStartOfImageMarkerCode = 0xD8;
    private const byte JpegStartOfScanCode = 0xDA;
    private const byte JpegEndOfImageMarkerCode = 0xD9;

    /// <summary>
    /// This buffer comes from the caller; after each read, only its first bytesRead bytes are
    /// valid.
    /// </summary>
    private readonly byte[] Buffer;
    /// <summary>
    /// One stream serves every frame: startImage truncates it and endImageAsync copies it out.
    /// </summary>
    private readonly MemoryStream outputStream;

    private Stream sourceStream;
    private Func<BlobModel, CancellationToken, Task> resultsConsumer;
    private bool insideFrame;
    private bool started;
    /// <summary>
    /// Set after start of scan, where data is not length-prefixed and only 0xFF bytes are looked
    /// for; restart markers are accepted only while it is set.
    /// </summary>
    private bool insideEntropy;
    private bool insideMarker;
    private bool insideLengthHeader;
    /// <summary>
    /// Holds the high byte of a two-byte segment length while the low byte may still be in the next
    /// chunk.
    /// </summary>
    private byte? lengthHeaderFirstByte;
    private int bytesRead;
    private int bufferReadIndex;
    /// <summary>
    /// Counts the bytes still to pass through unparsed: either the bytes up to the next 0xFF or the
    /// rest of a length-prefixed segment. The count carries over into later chunks.
    /// </summary>
    private long pendingBytesToSkip;

    public MjepgStreamSplitter(byte[] buffer, Stream inputStream, Func<BlobModel, CancellationToken, Task> consumer)
    {
        Buffer = buffer;
        sourceStream = inputStream;
        resultsConsumer = consumer;
        outputStream = new MemoryStream();
    }

    private int availableBytesOnCurrentBuffer
    {
        get { return Math.Max(0, bytesRead - bufferReadIndex); }
    }

    private MemoryStream currentFrame
    {
        get { return insideFrame ? outputStream : null; }
    }

    /// <summary>
    /// Blocking operation; returns when input stream ends.
    /// </summary>
    public async Task ProcessAsync(CancellationToken ct)
    {
        // Each instance runs only once, since parser state is never reset; a second call throws.
        if (started)
        {
            throw new InvalidOperationException();
        }

        started = true;

        while (!ct.IsCancellationRequested)
        {
            // A read of zero bytes ends the loop; a frame that has not reached an end-of-image
            // marker by then is never delivered.
            bytesRead = await sourceStream.ReadAsync(Buffer, ct);
            bufferReadIndex = 0;
            if (bytesRead == 0)
            {
                break;
            }

            await processBufferAsync(ct);
        }
    }

    /// <summary>
    /// This method MUST not be called if (availableBytesOnCurrentBuffer &lt;= 0)
    /// </summary>
    private byte getNextByte()
    {
        if (availableBytesOnCurrentBuffer == 0)
        {
            throw new InvalidOperationException();
        }

        var val = Buffer[bufferReadIndex++];
        currentFrame?.WriteByte(val);
        return val;
    }

    /// <summary>
    /// This method MUST not be called if (availableBytesOnCurrentBuffer &lt;= 0)
    /// </summary>
    private void skipBytes()
    {
        // Copies at most what this chunk still holds and leaves the rest of pendingBytesToSkip for
        // the next chunk.
        var bytesToWrite = (int)Math.Min(availableBytesOnCurrentBuffer, pendingBytesToSkip);

        if (bytesToWrite > 0)
        {
            currentFrame?.Write(Buffer, bufferReadIndex, bytesToWrite);

            bufferReadIndex += bytesToWrite;
            pendingBytesToSkip -= bytesToWrite;
        }
    }

    private void startImage()
    {
        if (insideFrame)
        {
            throw new InvalidOperationException();
        }

        insideFrame = true;
        // The 0xFF 0xD8 bytes were consumed while no frame was open, so they were not captured and
        // are written here directly.
        currentFrame!.SetLength(0);
        currentFrame!.WriteByte(JpegMarkerPrefix);
        currentFrame!.WriteByte(JpegStartOfImageMarkerCode);
    }

    private async Task endImageAsync(CancellationToken ct)
    {
        if (!insideFrame)
        {
            throw new InvalidOperationException();
        }

        var img = new BlobModel
        {
            Content = currentFrame!.ToArray(),
            ContentType = "image/jpeg"
        };

        // The frame is closed before the consumer is awaited, and the consumer gets its own array,
        // so the stream is free for the next frame.
        insideFrame = false;
        await resultsConsumer.Invoke(img, ct);
    }

    private async Task processBufferAsync(CancellationToken ct)
    {
        while (availableBytesOnCurrentBuffer > 0)
        {
            await processCycleAsync(ct);
        }
    }

    private async Task processCycleAsync(CancellationToken ct)
    {
        if (pendingBytesToSkip > 0)
        {
            skipBytes();
            return;
        }

        if (insideLengthHeader)
        {
            var b = getNextByte();

            if (!lengthHeaderFirstByte.HasValue)
            {
                lengthHeaderFirstByte = b;
                return;
            }

            // Lengths are big-endian and count their own two bytes, hence the minus two: bytes
            // 0x00 0x10 give 16, so 14 more bytes pass through.
            var length = (lengthHeaderFirstByte.Value << 8) + b;

            insideLengthHeader = false;
            lengthHeaderFirstByte = null;

            pendingBytesToSkip = length - 2;
            return;
        }

        if (insideMarker)
        {
            var marker = getNextByte();

            // Repeated 0xFF bytes are fill, so the parser stays inside the marker and takes the
            // next byte as the code.
            if (marker == JpegMarkerPrefix)
            {
                // decorative u+FF; wait for next iteration
                return;
            }

            insideMarker = false;

            if (marker == JpegEscapeMarkerCode || marker == JpegTestMarkerCode)
            {
                // zero-padded or test; wait for next iteration
                return;
            }

            // A restart marker outside entropy-coded data throws InvalidOperationException, which
            // ends ProcessAsync with that exception.
            if (marker is >= JpegRestartMarkerStartCode and <= JpegRestartMarkerEndCode)
            {
                if (!insideEntropy)
                {
                    throw new InvalidOperationException();
                }

                // restart is only used in entropy mode
                // wait for next iteration
                return;
            }

            // Start of scan enters entropy mode without reading a length header; the bytes that
            // follow are only scanned for 0xFF.
            if (marker == JpegStartOfScanCode)
            {
                // entropy mode is just a read, do not parse as marker
                insideEntropy = true;
                return;
            }

            // Any other marker ends entropy mode; start and end of image carry no length, and
            // every remaining marker is followed by a length header.
            insideEntropy = false;

            if (marker == JpegStartOfImageMarkerCode)
            {
                startImage();
                return;
            }

            if (marker == JpegEndOfImageMarkerCode)
            {
                await endImageAsync(ct);
                return;
            }

            insideLengthHeader = true;
            return;
        }

        readBufferUntilNextMarker();
    }

    private void readBufferUntilNextMarker()
    {
        Span<byte> buf = Buffer;
        var remaining = buf.Slice(bufferReadIndex, availableBytesOnCurrentBuffer);
        // The index of the first 0xFF becomes the count of bytes to pass through before the
        // marker; with no 0xFF, the whole rest of the chunk passes through.
        var orientation = remaining.IndexOf(JpegMarkerPrefix);
        if (orientation == -1)
        {
            pendingBytesToSkip = availableBytesOnCurrentBuffer;
            return;
        }

        pendingBytesToSkip = orientation;
        insideMarker = true;
    }

    public void Dispose()
    {
        outputStream.Dispose();
    }
}
