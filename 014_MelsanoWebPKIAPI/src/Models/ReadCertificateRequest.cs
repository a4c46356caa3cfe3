/*
 * Names the certificate to read by its thumbprint bytes.
 */
namespace Melsano.WebPki.CommonApi {
	public class ReadCertificateRequest {
		public byte[] CertificateThumbprint { get; set; }
	}
}
