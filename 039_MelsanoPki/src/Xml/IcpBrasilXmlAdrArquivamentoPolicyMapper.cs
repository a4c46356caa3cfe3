/*
 * Maps every signer, whatever the certificate, to the policy from GetAdrArquivamentoV24.
 */
namespace Melsano.Pki.Xml {

	internal class IcpBrasilXmlAdrArquivamentoPolicyMapper : IXmlPolicyMapper {

		public IcpBrasilXmlAdrArquivamentoPolicyMapper() {
		}

		public XmlPolicySpec GetPolicy(PKCertificate signerCertificate) {
			return BrazilXmlPolicySpec.GetAdrArquivamentoV24();
		}

	}
}
