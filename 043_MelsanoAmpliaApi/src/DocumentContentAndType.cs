namespace Melsano.Amplia.Api
{
    /// <summary>Document content and its content type.</summary>
    public class DocumentContentAndType
    {
        /// <summary>Document content.</summary>
        public byte[] Content { get; set; }

        /// <summary>Content type.</summary>
        public string ContentType { get; set; }
    }
}
