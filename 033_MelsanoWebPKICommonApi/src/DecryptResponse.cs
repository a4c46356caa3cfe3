/*
 * Response holding the decrypted bytes of a decrypt operation.
 */
namespace Melsano.WebPki.CommonApi
{
    public class DecryptResponse
    {
        public byte[] Decrypted { get; set; }
    }
}
