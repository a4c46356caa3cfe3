/*
 * Holds a hash to sign, with a certificate thumbprint and a digest algorithm name.
 */
namespace Melsano.WebPKI.API.Models {
	public class SignHashRequest {
		public byte[] CertificateThumbprint { get; set; }
		public byte[] Hash { get; set; }
		public string DigestAlgorithm { get; set; }
	}
}
