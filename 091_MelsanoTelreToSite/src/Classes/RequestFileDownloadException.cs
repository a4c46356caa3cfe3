/*
 * Signals a failed download of a request file, carrying the RequestFileDownload error code and the
 * URL for callers.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using System;

    public class RequestFileDownloadException : TelreToException
    {
        public string Uri { get; set; }

        public RequestFileDownloadException(string url, Exception innerException) : base(Api.ErrorCodes.RequestFileDownload, $"Download failed when downloading file from {url}. Please check the Url provided.", innerException)
        {
            this.Uri = url;
        }
    }
}
