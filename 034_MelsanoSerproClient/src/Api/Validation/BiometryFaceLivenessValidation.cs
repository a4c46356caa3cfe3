/*
 * Face input made of a flag, a format and image bytes; Newtonsoft writes the byte array as a
 * Base64 string.
 */
namespace Melsano.SerproClient.Api.Validation
{
    public class BiometryFaceLivenessValidation
    {
        public bool Vivacidade { get; set; }
        public BiometryFaceLivenessFormat Formato { get; set; }
        public byte[] Base64 { get; set; }
    }
}
