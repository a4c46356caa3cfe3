/*
 * Returns a started signature's token along with the hash to sign and its digest algorithm.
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
