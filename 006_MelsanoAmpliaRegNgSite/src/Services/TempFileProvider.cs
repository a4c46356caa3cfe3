/*
 * Creates a uniquely named empty temp file, opens a writable stream on it, and passes both to a
 * TempFileReference that owns and later deletes them.
 */
using Microsoft.Extensions.Logging;
using System.IO;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class TempFileProvider : ITempFileProvider
    {
        private readonly ILogger<TempFileProvider> logger;

        public TempFileProvider(ILogger<TempFileProvider> logger)
        {
            this.logger = logger;
        }

        public TempFileReference Create()
        {
            var path = Path.GetTempFileName();
            // File.Create opens the file for read and write and truncates it; the reference now
            // owns this stream.
            var stream = File.Create(path);

            return new TempFileReference(this.logger, path, stream);
        }
    }
}
