/*
 * A document prepared for signing: its text, content type and URL, plus the hash to sign and its
 * digest algorithm.
 */
namespace Melsano.Amplia.Api
{
    public class ToSignDocumentModel
    {
        public string Text { get; set; }
        public DigestAlgorithms DigestAlgorithm { get; set; }
        public byte[] ToSignHash { get; set; }
        public string ContentType { get; set; }
        public string Url { get; set; }
    }
}
