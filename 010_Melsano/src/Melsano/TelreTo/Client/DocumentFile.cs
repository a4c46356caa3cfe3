using Melsano.TelreTo.Api.Documents;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// One file of a document (original, marked or signed); the content is read from its URL
    /// through the service.
    /// </summary>
    public class DocumentFile
    {
        private readonly ITelreToService service;
        private readonly DocumentFileModel model;

        internal DocumentFile(ITelreToService service, DocumentFileModel model)
        {
            this.service = service;
            this.model = model;
        }

        public string Name => model.Name;

        public string MimeType => model.MimeType;

        public long Length => model.Length;

        public string Url => model.Url;

        public Task<Stream> OpenReadAsync(CancellationToken cancellationToken = default) => service.OpenReadAsync(model.Url, cancellationToken);

        public Task<byte[]> GetContentAsync(CancellationToken cancellationToken = default) => service.GetContentAsync(model.Url, cancellationToken);
    }
}
