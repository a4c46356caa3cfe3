/*
 * Adds the trust service's certificate alias to a PKCertificate built from the service's
 * certificate text, encoded as UTF-8 bytes; the byte-array constructor leaves Alias null.
 */
using Melsano.Pki.Stores;
using System.Text;

namespace Melsano.Pki.BrazilTrustServices {

	public class TrustServicePKCertificate : PKCertificate {

		public string Alias { get; }

		internal TrustServicePKCertificate(BrazilTrustServices.Models.CertificateModel model)
				: base(Encoding.UTF8.GetBytes(model.Certificate), false, null) {
			Alias = model.Alias;
		}

		internal TrustServicePKCertificate(byte[] content) : base(content, false, null) {
		}

	}

}
