using FFMpegCore.Pipes;
using Melsano.TelreTo.Api;
using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// An <see cref="IPipeSink"/> that splits an incoming MJPEG byte stream into a sequence of JPEG frames,
/// calling the given consumer for each frame.
/// </summary>
public class MjpegPipeSink : IPipeSink
{
    private Func<BlobModel, CancellationToken, Task> consumer;

    public MjpegPipeSink(Func<BlobModel, CancellationToken, Task> consumer)
    {
        this.consumer = consumer;
        BlockSize = 4096;
    }

    /// <summary>
    /// Gets or sets the size, in bytes, of the buffer used to read from the input stream
    /// </summary>
    public int BlockSize { get; set; }

    /// <summary>
    /// Keeps reading frames from the input stream, invoking the given callback for
    /// each new frame, until the stream ends or cancellation is requested.
    /// </summary>
    public async Task ReadAsync(Stream inputStream, CancellationToken ct)
    {
        // A new buffer is made for each call, so concurrent reads never share one.
        var bytes = new byte[BlockSize];
        using var splitter = new MjepgStreamSplitter(bytes, inputStream, consumer);
        await splitter.ProcessAsync(ct);
    }

    public string GetFormat() => "mjpeg";

    public string GetStreamArguments() => $"-f {GetFormat()}";
}
