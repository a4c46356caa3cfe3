/*
 * Extends signature info so that it also carries content bytes.
 */
namespace Melsano.WebPKI.API.Models {
    public class XmlSignatureInfo : SignatureInfo {
        public byte[] Content { get; set; }
    }
}
