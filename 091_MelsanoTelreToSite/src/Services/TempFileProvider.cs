/*
 * Creates a temporary file and hands back a reference that holds its path and an open stream, plus
 * the ResourceDisposer shared with the provider. The reference can rewind the stream so the
 * content can be read again. Disposing it closes the stream and passes the reference to the
 * disposer to delete the file.
 */
using System;
using System.IO;

namespace Melsano.TelreTo.Site.Services;

public class TempFileReference : IDisposable
{
    private readonly ResourceDisposer resourceDisposer;
    private bool disposed;

    public TempFileReference(ResourceDisposer resourceDisposer, string path, FileStream stream)
    {
        this.resourceDisposer = resourceDisposer;
        this.Path = path;
        this.Stream = stream;
    }

    public string Path { get; private set; }

    public FileStream Stream { get; private set; }

    public void Rewind()
    {
        if (disposed)
        {
            throw new ObjectDisposedException("Stream is already disposed");
        }
        if (Stream.CanSeek)
        {
            Stream.Seek(0, SeekOrigin.Begin);
        }
        else
        {
            // If the stream cannot seek, the file is reopened from the start, and the new stream
            // is read-only.
            Stream = File.OpenRead(Path);
        }
    }

    public virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                Stream.Dispose();
                Stream = null;
            }
            // Deletion is requested even when disposing is false. Setting the flag afterwards
            // makes any later call do nothing.
            resourceDisposer.DeleteTempFile(this);
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}

public class TempFileProvider
{
    private readonly ResourceDisposer resourceDisposer;

    public TempFileProvider(ResourceDisposer resourceDisposer)
    {
        this.resourceDisposer = resourceDisposer;
    }

    public TempFileReference Create()
    {
        string path = Path.GetTempFileName();
        // GetTempFileName has already created an empty file, and File.Create opens it for writing.
        FileStream stream = File.Create(path);
        return new TempFileReference(resourceDisposer, path, stream);
    }
}
