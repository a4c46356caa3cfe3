/*
 * Decryption result pairing the PIN outcome with the plaintext bytes produced.
 */
namespace Melsano.Amplia.Api.Keys
{
    public class DecryptResponse
    {
        public PinResult PinResult { get; set; }
        public byte[] Plaintext { get; set; }
    }
}
