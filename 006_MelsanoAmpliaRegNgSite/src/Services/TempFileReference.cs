/*
 * Owns a temp file path together with an open stream on it. Rewind lets the caller read back what
 * it wrote, either by seeking to the start or by reopening the file read-only. Dispose closes the
 * stream and deletes the file, logging failures instead of throwing, and does its work only once.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class TempFileReference : IDisposable
    {
        private readonly ILogger logger;
        private bool disposed = false;

        public TempFileReference(ILogger logger, string path, FileStream stream)
        {
            this.logger = logger;
            Path = path;
            Stream = stream;
        }

        public string Path { get; private set; }
        public FileStream Stream { get; private set; }

        public void Rewind()
        {
            if (disposed)
                throw new ObjectDisposedException($"TempFileReference is already disposed");

            // A seekable stream is reused as is, so it keeps its write access.
            if (Stream.CanSeek)
            {
                Stream.Seek(0, SeekOrigin.Begin);
                return;
            }

            // A failure while closing is logged and swallowed so that the reopen below still runs.
            try
            {
                Stream.Dispose();
            }
            catch (Exception ex)
            {
                this.logger.LogInformation(ex, "Error disposing closed stream");
            }

            // The replacement stream is read-only: writes after this point fail, while later
            // Rewind calls seek on it.
            Stream = File.OpenRead(Path);
        }

        /// <summary>
        /// With disposing false the stream is left alone, but deleting the file is still attempted.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Stream.Dispose();
                    Stream = null;
                }

                try
                {
                    // The stream is closed first when disposing, so this object's own handle does
                    // not block the delete; other errors are only logged.
                    File.Delete(Path);
                }
                catch (Exception ex)
                {
                    logger.LogInformation(ex, "Error deleting temp file '{Path}'", Path);
                }

                // The flag is set even after a failed delete, so the delete is never retried.
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
