/*
 * Symmetric encryption result pairing the PIN outcome with the cipher bytes.
 */
namespace Melsano.Amplia.Api.Keys
{
    public class SymmetricEncryptResponse
    {
        public PinResult PinResult { get; set; }
        public byte[] Cipher { get; set; }
    }
}
