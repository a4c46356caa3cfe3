/*
 * Returns the data to sign, its hash, and the digest algorithm by both name and OID.
 */
namespace Melsano.Spa.Api.PublicKeyAuthentication
{
    public class StartPublicKeyAuthenticationResponse
    {
        public byte[] ToSignData { get; set; }
        public byte[] ToSignHash { get; set; }
        public string DigestAlgorithmName { get; set; }
        public string DigestAlgorithmOid { get; set; }
    }
}
