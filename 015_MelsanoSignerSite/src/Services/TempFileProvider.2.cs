/*
 * TempFileProvider.Create makes a new temp file and opens it for writing. The returned
 * TempFileReference owns both the stream and the file, and deletes the file when disposed.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services;

public sealed class TempFileReference : IDisposable
{
	private readonly ILogger logger;
	private bool disposed;

	public TempFileReference(ILogger logger, string path, FileStream stream)
	{
		this.logger = logger;
		this.path = path;
		Stream = stream;
	}

	private string path { get; set; }

	public FileStream Stream { get; set; }

	/// <summary>
	/// Move the file position back to the start
	/// </summary>
	public void Rewind()
	{
		if (disposed)
			throw new ObjectDisposedException("TempFileReference is already disposed");

		// A seekable stream is rewound in place; otherwise the file is reopened read-only by path,
		// and the new stream replaces the old one.
		if (Stream.CanSeek)
		{
			Stream.Seek(0, SeekOrigin.Begin);
		}
		else // we need to reopen
		{
			Stream = System.IO.File.OpenRead(path);
		}
	}

	private void dispose(bool disposing)
	{
		// Dispose can be called more than once, and only the first call closes the stream and
		// deletes the file.
		if (disposed) return;

		if (disposing)
		{
			Stream.Dispose();
			Stream = null;
		}

		try
		{
			System.IO.File.Delete(path);
		}
		catch (Exception e)
		{
			logger.LogInformation(e, "Error deleting temp file '{Path}'", path);
		}

		disposed = true;
	}

	public void Dispose()
	{
		dispose(true);
		GC.SuppressFinalize(this);
	}
}

public class TempFileProvider
{
	private readonly ILogger<TempFileProvider> logger;

	public TempFileProvider(ILogger<TempFileProvider> logger)
	{
		this.logger = logger;
	}

	public TempFileReference Create()
	{
		// GetTempFileName creates an empty file, and File.Create opens it again for writing,
		// truncating it.
		var path = Path.GetTempFileName();
		var stream = System.IO.File.Create(path);
		return new TempFileReference(logger, path, stream);
	}
}
