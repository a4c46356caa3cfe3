namespace Melsano.Spa.Engine.Services;

/// <summary>
/// A read-only stream that passes through at most <see cref="MaxLength"/> bytes of another stream. Reading past the
/// cap stores the refusal in <see cref="Refusal"/> and throws it.
/// </summary>
public class LengthCappedStream : Stream
{
    private readonly Stream inner;
    private long position;

    public long MaxLength { get; }
    public Exception? Refusal { get; private set; }

    public LengthCappedStream(Stream inner, long maxLength)
    {
        this.inner = inner;
        MaxLength = maxLength;
    }

    public override int Read(byte[] buffer, int offset, int count) => checkCap(inner.Read(buffer, offset, count));

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        => checkCap(await inner.ReadAsync(buffer, cancellationToken));

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

    private int checkCap(int read)
    {
        position += read;
        if (position > MaxLength)
        {
            Refusal = ModelValidationException.ForParameter("file", $"The content exceeds the maximum length of {MaxLength} bytes");
            throw Refusal;
        }
        return read;
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => position; set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
