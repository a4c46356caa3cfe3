/*
 * Encrypt request adding the recipient's public key, carried as a string.
 */
namespace Melsano.WebPki.CommonApi
{
    public class EncryptRequest : BaseEncryptionRequest
    {
        public string PublicKey { get; set; }
    }
}
