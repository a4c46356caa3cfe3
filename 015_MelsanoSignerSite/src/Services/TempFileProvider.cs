/*
 * Creates a temporary file and returns a TempFileReference that holds an open stream on it;
 * disposing that reference deletes the file.
 */
using System.IO;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services
{
	public class TempFileProvider
	{
		private readonly ILogger<TempFileProvider> logger;

		public TempFileProvider(ILogger<TempFileProvider> logger)
		{
			this.logger = logger;
		}

		public TempFileReference Create()
		{
			string path = Path.GetTempFileName();
			var stream = File.Create(path);

			return new TempFileReference(this.logger, path, stream);
		}
	}
}
