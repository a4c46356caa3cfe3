/*
 * Raw document bytes with the name and content type to serve them under.
 */
namespace Melsano.Signer.Api.Documents
{
    public class DocumentContentModel
    {
        public byte[] Bytes { get; set; }

        public string Name { get; set; }

        public string ContentType { get; set; }
    }
}
