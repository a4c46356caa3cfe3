namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Stream helpers the site's services call. Written from their callers.
/// </summary>
public static class StreamExtensions
{
	/// <summary>
	/// Copies the stream from its current position into a new memory stream positioned at its start;
	/// the source is not disposed.
	/// </summary>
	public static MemoryStream ToMemoryStream(this Stream stream)
	{
		var memory = new MemoryStream();
		stream.CopyTo(memory);
		memory.Position = 0;
		return memory;
	}

	/// <summary>
	/// The same stream, moved to its start.
	/// </summary>
	public static T SeekBegin<T>(this T stream) where T : Stream
	{
		stream.Position = 0;
		return stream;
	}
}

/// <summary>
/// The memory streams the PDF services write into (plain memory streams, not pooled).
/// </summary>
public static class PooledStreamManager
{
	public static MemoryStream GetStream() => new();
}

/// <summary>
/// Wraps a stream so that disposing the wrapper (e.g. by a PDF reader or writer that closes its
/// stream) leaves the inner stream open.
/// </summary>
public class IndisposableStream<T>(T inner) : Stream where T : Stream
{
	private T Inner { get; } = inner;
	public override bool CanRead => Inner.CanRead;
	public override bool CanSeek => Inner.CanSeek;
	public override bool CanWrite => Inner.CanWrite;
	public override long Length => Inner.Length;
	public override long Position { get => Inner.Position; set => Inner.Position = value; }
	public override void Flush() => Inner.Flush();
	public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);
	public override long Seek(long offset, SeekOrigin origin) => Inner.Seek(offset, origin);
	public override void SetLength(long value) => Inner.SetLength(value);
	public override void Write(byte[] buffer, int offset, int count) => Inner.Write(buffer, offset, count);
	protected override void Dispose(bool disposing) => Flush();
}
