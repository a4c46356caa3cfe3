/*
 * Reads a stream into a byte array: a MemoryStream is copied directly, any other stream through an
 * async copy.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site;

public static class StreamExtensions
{
    public static async Task<byte[]> ReadToEndAsync(this Stream stream, CancellationToken cancellationToken = default)
    {
        if (stream is MemoryStream memoryStream)
            return memoryStream.ToArray();
        // Only the temporary buffer is disposed; the source stays open.
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer, cancellationToken);
        return buffer.ToArray();
    }
}
