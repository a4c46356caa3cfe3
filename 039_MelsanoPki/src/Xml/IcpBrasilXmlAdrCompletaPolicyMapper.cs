/*
 * Maps every signer, whatever the certificate, to the policy from GetAdrCompletaV24.
 */
namespace Melsano.Pki.Xml {

	internal class IcpBrasilXmlAdrCompletaPolicyMapper : IXmlPolicyMapper {

		public IcpBrasilXmlAdrCompletaPolicyMapper() {
		}

		public XmlPolicySpec GetPolicy(PKCertificate signerCertificate) {
			return BrazilXmlPolicySpec.GetAdrCompletaV24();
		}

	}
}
