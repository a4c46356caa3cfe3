/*
 * Holds data to sign, with a certificate thumbprint and a digest algorithm name.
 */
namespace Melsano.WebPKI.API.Models {
	public class SignDataRequest {
		public byte[] CertificateThumbprint { get; set; }
		public byte[] Data { get; set; }
		public string DigestAlgorithm { get; set; }
	}
}
