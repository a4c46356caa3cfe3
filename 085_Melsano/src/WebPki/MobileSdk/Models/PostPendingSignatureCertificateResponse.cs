/*
 * Holds a hash to sign and its digest algorithm OID, without thumbprint.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
	public class PostPendingSignatureCertificateResponse
	{
		public byte[] ToSignHash { get; set; }
		public string DigestAlgorithmOid { get; set; }
	}
}
