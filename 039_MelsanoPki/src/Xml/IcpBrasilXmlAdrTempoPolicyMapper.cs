/*
 * Maps every signer, whatever the certificate, to the policy from GetAdrTempoV23.
 */
namespace Melsano.Pki.Xml {

	internal class IcpBrasilXmlAdrTempoPolicyMapper : IXmlPolicyMapper {

		public IcpBrasilXmlAdrTempoPolicyMapper() {
		}

		public XmlPolicySpec GetPolicy(PKCertificate signerCertificate) {
			return BrazilXmlPolicySpec.GetAdrTempoV23();
		}

	}
}
