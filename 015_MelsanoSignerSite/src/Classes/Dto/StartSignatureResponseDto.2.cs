/*
 * Holds a token, a hash to be signed, and the digest algorithm for that hash.
 */
using Melsano.Pki;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class StartSignatureResponseDto
    {
        public string Token { get; set; }
        public byte[] ToSignHash { get; set; }
        public DigestAlgorithm DigestAlgorithm { get; set; }
    }
}
