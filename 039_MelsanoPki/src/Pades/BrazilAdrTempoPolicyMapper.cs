/*
 * Maps every certificate, without reading it, to the PKI Brazil AdrTempo V10 policy spec.
 */
namespace Melsano.Pki.Pades {
	class BrazilAdrTempoPolicyMapper : IPadesPolicyMapper {
		public BrazilAdrTempoPolicyMapper() {
		}

		public PadesPolicySpec GetPolicy(PKCertificate cert) {
			return PadesPolicySpec.PkiBrazil.GetAdrTempoV10();
		}
	}
}
