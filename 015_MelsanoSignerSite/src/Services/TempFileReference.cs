/*
 * Owns one temporary file path and its stream until disposal. Rewind resets the stream to the
 * start so it can be read again, and Dispose closes the stream and deletes the file.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services
{
	public sealed class TempFileReference : IDisposable
	{
		private readonly ILogger logger;
		private bool disposed;

		public TempFileReference(ILogger logger, string path, FileStream stream)
		{
			this.logger = logger;
			this.path = path;

			this.Stream = stream;
		}

		private string path { get; set; }

		public FileStream Stream { get; set; }

		public void Rewind()
		{
			if (disposed)
				throw new ObjectDisposedException($"TempFileReference is already disposed");
			
			if (this.Stream.CanSeek) {
				this.Stream.Seek(0, SeekOrigin.Begin);
				return;
			}

			// A stream that cannot seek is replaced by a fresh read-only stream on the same path,
			// so later access through Stream is read-only.
			this.Stream = File.OpenRead(this.path);
		}

		private void dispose(bool disposing)
		{
			if (disposed)
				return;
			
			if (disposing) {
				this.Stream.Dispose();
				this.Stream = null;
			}

			// A failed delete is logged at information level instead of thrown, so a missing or
			// locked file does not make Dispose throw.
			try {
				File.Delete(this.path);
			}
			catch (Exception ex) {
				this.logger.LogInformation(ex, "Error deleting temp file '{Path}'", this.path);
			}

			this.disposed = true;
		}

		public void Dispose()
		{
			this.dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
