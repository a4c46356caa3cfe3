/*
 * Refers to a document by URL, together with its content type.
 */
namespace Melsano.Amplia.Api
{
    public class DocumentUrlAndType
    {
        public string Url { get; set; }
        public string ContentType { get; set; }
    }
}
