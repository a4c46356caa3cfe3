/*
 * Response holding the ciphertext produced by an encrypt operation.
 */
namespace Melsano.WebPki.CommonApi
{
    public class EncryptResponse
    {
        public byte[] Encrypted { get; set; }
    }
}
