/*
 * Signing result pairing the PIN outcome with the produced CMS bytes.
 */
namespace Melsano.Amplia.Api.Keys
{
    public class SignCadesResponse
    {
        public PinResult PinResult { get; set; }
        public byte[] Cms { get; set; }
    }
}
