/*
 * Pairs a trust service certificate with its key; Alias relies on the constructor accepting only a
 * TrustServicePKCertificate to cast Certificate back.
 */
namespace Melsano.Pki.BrazilTrustServices {

	public class TrustServicePKCertificateWithKey : PKCertificateWithKey {

		public string Alias => ((TrustServicePKCertificate)base.Certificate).Alias;

		internal TrustServicePKCertificateWithKey(TrustServicePKCertificate certificate, IPrivateKey privateKey) : base(certificate, privateKey) {
		}

	}

}
