/*
 * Maps every certificate, without reading it, to the PKI Brazil AdrCompleta V12 policy spec.
 */
namespace Melsano.Pki.Pades {
	class BrazilAdrCompletaPolicyMapper : IPadesPolicyMapper {
		public BrazilAdrCompletaPolicyMapper() {
		}

		public PadesPolicySpec GetPolicy(PKCertificate cert) {
			return PadesPolicySpec.PkiBrazil.GetAdrCompletaV12();
		}
	}
}
