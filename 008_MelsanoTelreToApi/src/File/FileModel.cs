namespace Melsano.TelreTo.Api.File
{
    /// <summary>
    /// A file as the older API versions passed it (content, blob token or URL); the site converts it
    /// into a FileReferenceModel (Util.ToFileReferenceModel).
    /// </summary>
    public class FileModel
    {
        public string MimeType { get; set; }
        public byte[] Content { get; set; }
        public string BlobToken { get; set; }
        public string Url { get; set; }
    }
}
