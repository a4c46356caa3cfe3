/*
 * Holds a hash to sign, its digest algorithm OID and certificate thumbprint.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class GetPendingSignatureResponse
	{
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
		public string CertificateThumbprint { get; set; }
	}
}
