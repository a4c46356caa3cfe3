/*
 * Maps every signer, whatever the certificate, to GetAdrBasicaV23, passing on the constructor's
 * flag, which defaults to true.
 */
namespace Melsano.Pki.Xml {

	internal class IcpBrasilXmlAdrBasicaPolicyMapper : IXmlPolicyMapper {

		private bool _NoISO_IEC_9594_8_2005;
		public IcpBrasilXmlAdrBasicaPolicyMapper(bool NoISO_IEC_9594_8_2005 = true) {
			_NoISO_IEC_9594_8_2005 = NoISO_IEC_9594_8_2005;
		}

		public XmlPolicySpec GetPolicy(PKCertificate signerCertificate) {
			return BrazilXmlPolicySpec.GetAdrBasicaV23(_NoISO_IEC_9594_8_2005);
		}

	}
}
