/*
 * Serves a byte array as a read-only file that always exists, so content built in memory can stand
 * in for a disk file. Each read opens a new stream over the same array.
 */
using System;
using System.IO;
using Microsoft.Extensions.FileProviders;

namespace Melsano.Spa.Engine.Services;

public class MemoryFileInfo : IFileInfo
{
    protected readonly byte[] Content;


    public MemoryFileInfo(string name, DateTimeOffset lastModified, byte[] content)
    {
        this.Name = name;
        this.LastModified = lastModified;
        this.Content = content;
    }

    public virtual bool Exists => true;
    public virtual long Length => Content.Length;
    public virtual string PhysicalPath => null;
    public virtual string Name { get; }
    public virtual DateTimeOffset LastModified { get; }
    public virtual bool IsDirectory => false;

    public virtual Stream CreateReadStream()
    {
        // Each call starts at position zero, so callers can read the content more than once.
        return new MemoryStream(Content);
    }
}
