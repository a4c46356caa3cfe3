using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace Melsano.CommonWebApi
{
    /// <summary>
    /// Action result for returning a file in Web API
    /// </summary>
    public class FileResult : IHttpActionResult
    {
        /// <summary>
        /// These fields hold the state for a single response. The stream is handed to
        /// StreamContent, which is disposed with the response, so one instance should be executed
        /// only once.
        /// </summary>
        Stream contentStream;
        string mimeType;
        string fileName;

        /// <summary>
        /// Construct an instance of <see cref="FileResult"/> class for the file with the specified content, MIME type and optional name
        /// </summary>
        /// <param name="contentStream"></param>
        /// <param name="mimeType"></param>
        /// <param name="fileName"></param>
        public FileResult(Stream contentStream, string mimeType, string fileName = null)
        {
            this.contentStream = contentStream;
            this.mimeType = mimeType;
            this.fileName = fileName;
        }

        /// <summary>
        /// Construct an instance of <see cref="FileResult"/> class for the file with the specified content, MIME type and optional name
        /// </summary>
        /// <param name="content"></param>
        /// <param name="mimeType"></param>
        /// <param name="fileName"></param>
        public FileResult(byte[] content, string mimeType, string fileName = null)
            : this(new MemoryStream(content), mimeType, fileName)
        {
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // StreamContent reads from the stream's current position. A stream passed in after it
            // has been read must be rewound by the caller.
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(contentStream)
            };

            // A null or badly formed mimeType makes MediaTypeHeaderValue throw here, before any
            // response is returned.
            response.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);

            // Without a name, no Content-Disposition header is sent, and the client decides
            // whether to show the file or save it. With a name, the header marks it as an
            // attachment.
            if (!String.IsNullOrEmpty(fileName))
            {
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName,
                };
            }

            return Task.FromResult(response);
        }

    }
}
